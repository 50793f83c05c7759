using Mosaik.Components;
using Tesserae;

namespace Mosaik
{
    public static partial class UI
    {
        public static CardContent CardContent(Header header) => new CardContent(header, null);

        /// <summary>A hub page whose title row carries one command (e.g. an add button).</summary>
        public static SectionStack HubStack(string hubTitle, string href, string homeHref, IComponent title)
            => HubStack(hubTitle, href, homeHref, null, title is null ? null : new[] { title });
    }

    // UI.Neighbors(..., limitToOntologyKeys: ...) and UI.EmptyBenefits(headline: ..., bullet1: ..., btn1: ...): the names some
    // callers give to parameters that UI names otherwise; extensions of Mosaik.UI, as a second member of the same parameter types
    // cannot stand beside the first.
    public static class UIParameterNameExtensions
    {
        extension(UI)
        {
            /// <summary>limitToOntologyKeys are the node types to show (targetNodeTypes).</summary>
            public static Neighbors Neighbors(System.Func<System.Threading.Tasks.Task<Schema.UIDResults>> query, string[] limitToOntologyKeys)
                => UI.Neighbors(query, targetNodeTypes: limitToOntologyKeys);

            public static IComponent EmptyBenefits(string headline, string image, string bullet1, string bullet2, string bullet3, string bullet4,
                IComponent btn1, UIcons icon1 = UIcons.Speedometer, UIcons icon2 = UIcons.Speedometer, UIcons icon3 = UIcons.Speedometer, UIcons icon4 = UIcons.Speedometer,
                string color1 = "var(--tss-success-background-color)", string color2 = "var(--tss-success-background-color)", string color3 = "var(--tss-success-background-color)",
                string color4 = "var(--tss-success-background-color)")
                => UI.EmptyBenefits(headline, image, bullet1, bullet2, bullet3, bullet4, btn1, icon1, icon2, icon3, icon4, color1, color2, color3, color4);
        }
    }
}
