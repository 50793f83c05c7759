/*
 * Wraps the global zip JavaScript object for C# callers. A BlobReader over a Blob goes to
 * createReader, whose ZipReader lists the entries, and each entry's getData fills a BlobWriter and
 * hands back a Blob. Every promise is turned into a callback. A failure is only written to the
 * console, so on error the success callback is never called.
 */
using System;
using System.Runtime.InteropServices.JavaScript;
using H5;
using static H5.Core.dom;

namespace Retyped
{
    /// <summary>
    /// Binding of the zip.js library (npm @zip.js/zip.js, global <c>zip</c>) in the callback style the code uses:
    /// open a zip Blob, list its entries, read an entry into a Blob.
    /// </summary>
    public static partial class zip_js
    {
        public static class zip
        {
            /// <summary>Kept for callers; the library here runs without separate worker scripts.</summary>
            public static string workerScriptsPath { get; set; }

            public delegate void createReaderFn(ZipReader zipReader);

            public static void createReader(Reader reader, createReaderFn callback, Action<string> onerror = null)
            {
                // Web workers are switched off in the library configuration every time, just
                // before each reader is built. The callback then runs at once, and onerror is
                // never called.
                var zr = new ZipReader(Script.Write<JSObject>("(zip.configure({ useWebWorkers: false }), new zip.ZipReader({0}))", reader.Js));
                callback(zr);
            }

            public abstract class Reader { internal JSObject Js; }

            public sealed class BlobReader : Reader
            {
                public BlobReader(Blob blob) { Js = Script.Write<JSObject>("new zip.BlobReader({0})", blob); }
            }

            public abstract class Writer { internal JSObject Js; }

            public sealed class BlobWriter : Writer
            {
                /// <summary>
                /// A null MIME type is passed to the library as an empty string.
                /// </summary>
                public BlobWriter(string mimeType) { Js = Script.Write<JSObject>("new zip.BlobWriter({0})", mimeType ?? ""); }
            }

            public sealed class ZipReader
            {
                private readonly JSObject _js;
                internal ZipReader(JSObject js) { _js = js; }

                public void getEntries(Action<Entry[]> callback)
                {
                    Action<JSObject> onEntries = list =>
                    {
                        // The JavaScript array is read through its length and index properties,
                        // and each element is wrapped in one Entry.
                        var count = (int)Interop.Get<double>(list, "length");
                        var entries = new Entry[count];
                        for (int i = 0; i < count; i++) entries[i] = new Entry(Interop.Get<JSObject>(list, i.ToString()));
                        callback(entries);
                    };
                    Action<string> onError = e => console.error("zip: " + e);
                    Script.Write("{0}.getEntries().then(es => {1}(es), e => {2}(String(e)))", _js, onEntries, onError);
                }

                public void close(Action callback = null)
                {
                    Action done = () => callback?.Invoke();
                    // The callback runs only after the close promise resolves; a rejected close
                    // calls nothing.
                    Script.Write("{0}.close().then(() => {1}())", _js, done);
                }
            }

            public sealed class Entry
            {
                private readonly JSObject _js;
                public readonly string filename;
                public readonly bool directory;

                internal Entry(JSObject js)
                {
                    _js = js;
                    filename = Interop.Get<string>(js, "filename");
                    // Name and directory flag are read once here; later reads do not go back to
                    // the JavaScript object.
                    directory = Interop.Get<bool>(js, "directory");
                }

                public void getData(Writer writer, Action<object> onend)
                {
                    // The resulting Blob reaches the caller typed as object.
                    Action<Blob> done = b => onend(b);
                    Action<string> onError = e => console.error("zip: " + e);
                    Script.Write("{0}.getData({1}).then(b => {2}(b), e => {3}(String(e)))", _js, writer.Js, done, onError);
                }
            }
        }
    }
}
