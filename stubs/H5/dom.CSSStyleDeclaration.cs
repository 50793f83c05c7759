// Stand-in for the browser DOM types of the H5 toolchain (H5.Core.dom), forwarding to the real JS objects.
using System;
using System.Runtime.InteropServices.JavaScript;
using static H5.Core.dom;
using static H5.Core.es5;

namespace H5.Core
{
    public static partial class dom
    {
        public partial class CSSStyleDeclaration : JSWrapper
        {
            public string getPropertyValue(string propertyName) => Call<string>("getPropertyValue", propertyName);
            public void setProperty(string propertyName, string value) => Call("setProperty", propertyName, value);
            public string outlineOffset { get => Get<string>("outlineOffset"); set => Set("outlineOffset", value); }
            public string transitionDelay { get => Get<string>("transitionDelay"); set => Set("transitionDelay", value); }
            public void setProperty(string propertyName, string value, string priority) => Call("setProperty", propertyName, value, priority);
            public string removeProperty(string propertyName) => Call<string>("removeProperty", propertyName);
            public string cssText { get => Get<string>("cssText"); set => Set("cssText", value); }
            public string display { get => Get<string>("display"); set => Set("display", value); }
            public string position { get => Get<string>("position"); set => Set("position", value); }
            public string width { get => Get<string>("width"); set => Set("width", value); }
            public string height { get => Get<string>("height"); set => Set("height", value); }
            public string minWidth { get => Get<string>("minWidth"); set => Set("minWidth", value); }
            public string minHeight { get => Get<string>("minHeight"); set => Set("minHeight", value); }
            public string maxWidth { get => Get<string>("maxWidth"); set => Set("maxWidth", value); }
            public string maxHeight { get => Get<string>("maxHeight"); set => Set("maxHeight", value); }
            public string top { get => Get<string>("top"); set => Set("top", value); }
            public string left { get => Get<string>("left"); set => Set("left", value); }
            public string right { get => Get<string>("right"); set => Set("right", value); }
            public string bottom { get => Get<string>("bottom"); set => Set("bottom", value); }
            public string margin { get => Get<string>("margin"); set => Set("margin", value); }
            public string marginTop { get => Get<string>("marginTop"); set => Set("marginTop", value); }
            public string marginLeft { get => Get<string>("marginLeft"); set => Set("marginLeft", value); }
            public string marginRight { get => Get<string>("marginRight"); set => Set("marginRight", value); }
            public string marginBottom { get => Get<string>("marginBottom"); set => Set("marginBottom", value); }
            public string padding { get => Get<string>("padding"); set => Set("padding", value); }
            public string paddingTop { get => Get<string>("paddingTop"); set => Set("paddingTop", value); }
            public string paddingLeft { get => Get<string>("paddingLeft"); set => Set("paddingLeft", value); }
            public string paddingRight { get => Get<string>("paddingRight"); set => Set("paddingRight", value); }
            public string paddingBottom { get => Get<string>("paddingBottom"); set => Set("paddingBottom", value); }
            public string color { get => Get<string>("color"); set => Set("color", value); }
            public string background { get => Get<string>("background"); set => Set("background", value); }
            public string backgroundColor { get => Get<string>("backgroundColor"); set => Set("backgroundColor", value); }
            public string backgroundImage { get => Get<string>("backgroundImage"); set => Set("backgroundImage", value); }
            public string backgroundSize { get => Get<string>("backgroundSize"); set => Set("backgroundSize", value); }
            public string backgroundPosition { get => Get<string>("backgroundPosition"); set => Set("backgroundPosition", value); }
            public string backgroundRepeat { get => Get<string>("backgroundRepeat"); set => Set("backgroundRepeat", value); }
            public string border { get => Get<string>("border"); set => Set("border", value); }
            public string borderTop { get => Get<string>("borderTop"); set => Set("borderTop", value); }
            public string borderBottom { get => Get<string>("borderBottom"); set => Set("borderBottom", value); }
            public string borderLeft { get => Get<string>("borderLeft"); set => Set("borderLeft", value); }
            public string borderRight { get => Get<string>("borderRight"); set => Set("borderRight", value); }
            public string borderColor { get => Get<string>("borderColor"); set => Set("borderColor", value); }
            public string borderWidth { get => Get<string>("borderWidth"); set => Set("borderWidth", value); }
            public string borderStyle { get => Get<string>("borderStyle"); set => Set("borderStyle", value); }
            public string borderRadius { get => Get<string>("borderRadius"); set => Set("borderRadius", value); }
            public string opacity { get => Get<string>("opacity"); set => Set("opacity", value); }
            public string overflow { get => Get<string>("overflow"); set => Set("overflow", value); }
            public string overflowX { get => Get<string>("overflowX"); set => Set("overflowX", value); }
            public string overflowY { get => Get<string>("overflowY"); set => Set("overflowY", value); }
            public string zIndex { get => Get<string>("zIndex"); set => Set("zIndex", value); }
            public string cursor { get => Get<string>("cursor"); set => Set("cursor", value); }
            public string visibility { get => Get<string>("visibility"); set => Set("visibility", value); }
            public string transform { get => Get<string>("transform"); set => Set("transform", value); }
            public string transition { get => Get<string>("transition"); set => Set("transition", value); }
            public string fontSize { get => Get<string>("fontSize"); set => Set("fontSize", value); }
            public string fontWeight { get => Get<string>("fontWeight"); set => Set("fontWeight", value); }
            public string fontFamily { get => Get<string>("fontFamily"); set => Set("fontFamily", value); }
            public string fontStyle { get => Get<string>("fontStyle"); set => Set("fontStyle", value); }
            public string lineHeight { get => Get<string>("lineHeight"); set => Set("lineHeight", value); }
            public string textAlign { get => Get<string>("textAlign"); set => Set("textAlign", value); }
            public string textDecoration { get => Get<string>("textDecoration"); set => Set("textDecoration", value); }
            public string textOverflow { get => Get<string>("textOverflow"); set => Set("textOverflow", value); }
            public string whiteSpace { get => Get<string>("whiteSpace"); set => Set("whiteSpace", value); }
            public string wordBreak { get => Get<string>("wordBreak"); set => Set("wordBreak", value); }
            public string verticalAlign { get => Get<string>("verticalAlign"); set => Set("verticalAlign", value); }
            public string flex { get => Get<string>("flex"); set => Set("flex", value); }
            public string flexGrow { get => Get<string>("flexGrow"); set => Set("flexGrow", value); }
            public string flexShrink { get => Get<string>("flexShrink"); set => Set("flexShrink", value); }
            public string flexBasis { get => Get<string>("flexBasis"); set => Set("flexBasis", value); }
            public string flexDirection { get => Get<string>("flexDirection"); set => Set("flexDirection", value); }
            public string flexWrap { get => Get<string>("flexWrap"); set => Set("flexWrap", value); }
            public string alignItems { get => Get<string>("alignItems"); set => Set("alignItems", value); }
            public string alignSelf { get => Get<string>("alignSelf"); set => Set("alignSelf", value); }
            public string justifyContent { get => Get<string>("justifyContent"); set => Set("justifyContent", value); }
            public string gap { get => Get<string>("gap"); set => Set("gap", value); }
            public string boxShadow { get => Get<string>("boxShadow"); set => Set("boxShadow", value); }
            public string boxSizing { get => Get<string>("boxSizing"); set => Set("boxSizing", value); }
            public string pointerEvents { get => Get<string>("pointerEvents"); set => Set("pointerEvents", value); }
            public string userSelect { get => Get<string>("userSelect"); set => Set("userSelect", value); }
            public string outline { get => Get<string>("outline"); set => Set("outline", value); }
            public string filter { get => Get<string>("filter"); set => Set("filter", value); }
            public string animation { get => Get<string>("animation"); set => Set("animation", value); }
            public string content { get => Get<string>("content"); set => Set("content", value); }
            public string cssFloat { get => Get<string>("cssFloat"); set => Set("cssFloat", value); }
            public string resize { get => Get<string>("resize"); set => Set("resize", value); }
            public string objectFit { get => Get<string>("objectFit"); set => Set("objectFit", value); }
        }
    }
}
