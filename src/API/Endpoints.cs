using System.Linq;
using System.Threading.Tasks;
using Mosaik.Helpers;

namespace Mosaik.API.Queries
{
    /// <summary>The workspace's custom code endpoints: each is called by its path with a text body and answers JSON (or text).</summary>
    public static class Endpoints
    {
        public static Task<T> CallAsync<T>(string endpoint, string body)
            => REQ.New(new object[] { "endpoints" }.Concat((endpoint ?? "").Split('/').Where(p => p.Length > 0)).ToArray()).WithBody(body).PostAsync<T>();
    }
}
