// Stand-in for the browser DOM types of the H5 toolchain (H5.Core.dom), forwarding to the real JS objects.
using System;
using System.Runtime.InteropServices.JavaScript;
using static H5.Core.dom;
using static H5.Core.es5;

namespace H5.Core
{
    public static partial class dom
    {
        public static partial class Literals
        {
            public static partial class Types
            {
                public partial class MouseEvent : dom.MouseEvent { }
            }
        }
    }
}
