// Stand-in for the browser DOM types of the H5 toolchain: querySelectorAll typed to the element type the caller expects.
namespace H5.Core
{
    public static partial class dom
    {
        public partial class Element
        {
            public NodeListOf<T> querySelectorAll<T>(string selectors) where T : Element => Call<NodeListOf<T>>("querySelectorAll", selectors);
        }
    }
}
