// Stand-in for the H5 toolchain's H5.Core.dom.BlobPropertyBag / FilePropertyBag: options passed to JS as plain objects.
namespace H5.Core
{
    public static partial class dom
    {
        [ObjectLiteral]
        public partial class BlobPropertyBag
        {
            public string type;
            public string endings;
        }

        [ObjectLiteral]
        public partial class FilePropertyBag : BlobPropertyBag
        {
            public double? lastModified;
        }
    }
}
