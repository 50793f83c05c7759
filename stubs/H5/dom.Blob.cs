// Stand-in for the browser DOM types of the H5 toolchain (H5.Core.dom), forwarding to the real JS objects.
using System;
using System.Runtime.InteropServices.JavaScript;
using static H5.Core.dom;
using static H5.Core.es5;

namespace H5.Core
{
    public static partial class dom
    {
        public partial class Blob : JSWrapper
        {
            public Blob(object[] blobParts) : base(Interop.New("Blob", new object[] { blobParts })) { }
            public Blob(object[] blobParts, BlobPropertyBag options) : base(Interop.New("Blob", blobParts, options)) { }
            protected Blob() { }
            public double size => Get<double>("size");
            public string type => Get<string>("type");
            public Blob slice(double start, double end) => Call<Blob>("slice", start, end);
            public es5.Promise<USVString> text() => Call<es5.Promise<USVString>>("text");
            public es5.Promise<ArrayBuffer> arrayBuffer() => Call<es5.Promise<ArrayBuffer>>("arrayBuffer");
        }

        public partial class File : Blob
        {
            public File(object[] fileBits, string fileName) : base() { Attach(Interop.New("File", fileBits, fileName)); }
            public File(object[] fileBits, string fileName, FilePropertyBag options) : base() { Attach(Interop.New("File", fileBits, fileName, options)); }
            protected File() { }
            public string name => Get<string>("name");
            public double lastModified => Get<double>("lastModified");
        }

        public partial class ArrayBuffer : JSWrapper
        {
            public double byteLength => Get<double>("byteLength");
        }

        public partial class URL : JSWrapper
        {
            public URL(string url) : base(Interop.New("URL", url)) { }
            public URL(string url, string @base) : base(Interop.New("URL", url, @base)) { }
            protected URL() { }
            public static string createObjectURL(object obj) => Interop.Call<string>(Interop.Get<JSObject>(Interop.Global, "URL"), "createObjectURL", obj);
            public static void revokeObjectURL(string url) => Interop.CallVoid(Interop.Get<JSObject>(Interop.Global, "URL"), "revokeObjectURL", url);
            public string href { get => Get<string>("href"); set => Set("href", value); }
            public string protocol { get => Get<string>("protocol"); set => Set("protocol", value); }
            public string host { get => Get<string>("host"); set => Set("host", value); }
            public string hostname { get => Get<string>("hostname"); set => Set("hostname", value); }
            public string pathname { get => Get<string>("pathname"); set => Set("pathname", value); }
            public string search { get => Get<string>("search"); set => Set("search", value); }
            public string hash { get => Get<string>("hash"); set => Set("hash", value); }
            public string port { get => Get<string>("port"); set => Set("port", value); }
            public string origin => Get<string>("origin");
            public URLSearchParams searchParams => Get<URLSearchParams>("searchParams");
        }

        /// <summary>A window's URL constructor (window.URL), for its own functions.</summary>
        public sealed class URLConstructor
        {
            private readonly JSObject _url;
            internal URLConstructor(JSObject url) { _url = url; }
            public string createObjectURL(object obj) => Interop.Call<string>(_url, "createObjectURL", obj);
        }

        public partial class URLSearchParams : JSWrapper
        {
            public URLSearchParams(string init) : base(Interop.New("URLSearchParams", init)) { }
            protected URLSearchParams() { }
            public string get(string name) => Call<string>("get", name);
            public bool has(string name) => Call<bool>("has", name);
            public void set(string name, string value) => Call("set", name, value);
        }
    }
}
