/*
 * Shows a document in a short form next to a button that swaps in the full rendering. The
 * constructor builds both renderings up front. A flag captured by the button's click handler
 * tracks which rendering sits inside a Raw container, and the button's icon follows that flag.
 * ForField loads a field's document asynchronously inside a Defer, and shows an empty Raw if the
 * load throws.
 */
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using Tesserae;
using UID;
using static Tesserae.UI;

namespace Mosaik.Components
{
    public class DocumentComponent : IComponent
    {
        private readonly Stack _rendered;

        public DocumentComponent(Document doc, Action<Helpers.EntityClickEvent> onClick = null, Func<string, bool> isEntityHidden = null)
        {
            bool currentIsFast = true;
            // Both views are built eagerly with the same click and hidden-entity callbacks, so
            // toggling never re-renders. The fast view is capped with limit 250.
            var fastDocDiv = Helpers.Documents.FastRender(doc, onClick, limit: 250, isEntityHidden: isEntityHidden);
            var docDiv = Helpers.Documents.Render(doc, onClick: onClick, isEntityHidden: isEntityHidden);

            Raw _raw = Raw(Raw(fastDocDiv).Render());

            var button = Button().P(0).Margin(0.px()).SetIcon(UIcons.Maximize);
            button.OnClick(() =>
            {
                // The flag starts true, so the first click shows the full view and a second click
                // returns to the fast one.
                currentIsFast = !currentIsFast;
                _raw.Content(If(
                    currentIsFast,
                    Raw(fastDocDiv),
                    Raw(docDiv)
                ));
                button.SetIcon(currentIsFast ? UIcons.Maximize : UIcons.Minimize);
            });

            // Grow(1) lets the document take the row's free space beside the button.
            _rendered = HStack().Children(_raw.Width(10.px()).Grow(1).AlignStart(), button.AlignStart());
        }

        public H5.Core.dom.HTMLElement Render() => _rendered.Render();

        public static IComponent ForField(UID128 uid, string field, Action<Helpers.EntityClickEvent> onClick = null)
        {
            return Defer(async () =>
            {
                try
                {
                    var document = await Helpers.DocumentHelper.GetDocumentForFieldAsync(uid, field);
                    return new DocumentComponent(document, onClick);
                }
                catch (Exception)
                {
                    // Any exception from the fetch leaves an empty Raw in place of the document
                    // rather than failing the page.
                    return Raw();
                }
            });
        }
    }
}
