// Stand-in for the H5 toolchain's H5.Core.es5.Promise<T>: wraps a JS Promise.
using System;
using System.Threading.Tasks;

namespace H5.Core
{
    public static partial class es5
    {
        public partial class Promise<T> : JSWrapper
        {
            public async Task<T> ToTask() => (T)Interop.FromJs(await Interop.AwaitJs(JsObject), typeof(T));
            public Promise<object> then(Action<T> onfulfilled) => Call<Promise<object>>("then", onfulfilled);
            public Promise<object> then(Action<T> onfulfilled, Action<object> onrejected) => Call<Promise<object>>("then", onfulfilled, onrejected);
            public Promise<object> @catch(Action<object> onrejected) => Call<Promise<object>>("catch", onrejected);
        }
    }
}
