/*
 * Builds a monospaced pre/code block that holds the text as plain text, optionally tagged with a
 * language class and made editable in the browser. The setters only store values; nothing is drawn
 * until Build. Build makes fresh elements on every call, so a later SetText does not change a
 * block that has already been built.
 */
using System;
using Tesserae;
using static H5.Core.dom;

namespace Mosaik.Helpers
{
    /// <summary>Source text shown as a monospaced block, in lines as written; editable when active.</summary>
    public sealed class CodeViewer
    {
        private readonly bool _active;
        private string _text = "";
        private string _language;

        public CodeViewer(bool active = true)
        {
            _active = active;
        }

        public CodeViewer SetText(string text)
        {
            _text = text ?? "";
            return this;
        }

        /// <summary>Names the language from a file extension ("cs" is csharp); it is set on the block as a "language-…" class.</summary>
        public CodeViewer SetLanguageByExtension(string extension)
        {
            var ext = (extension ?? "").TrimStart('.').ToLowerInvariant();
            // Only a few short extensions are mapped; any other is used as it is, so "rb" gives
            // "language-rb". An empty extension sets no class.
            _language = ext switch
            {
                "cs" => "csharp",
                "js" or "mjs" => "javascript",
                "ts" => "typescript",
                "py" => "python",
                "md" => "markdown",
                "htm" => "html",
                "yml" => "yaml",
                "sh" => "bash",
                _ => ext,
            };
            return this;
        }

        public Raw Build(Action<CodeViewer> configure = null)
        {
            // The callback runs before the elements are made, so the settings it applies appear in
            // this block.
            configure?.Invoke(this);
            var pre = (HTMLElement)document.createElement("pre");
            var code = (HTMLElement)document.createElement("code");
            if (!string.IsNullOrEmpty(_language)) code.className = "language-" + _language;
            // Set as textContent, not markup, so any tags in the source show as text.
            code.textContent = _text;
            if (_active) code.setAttribute("contenteditable", "true");
            pre.style.margin = "0";
            // Keeps line breaks and spacing as written, and scrolls long lines instead of wrapping
            // them.
            pre.style.whiteSpace = "pre";
            pre.style.fontFamily = "monospace";
            pre.style.overflow = "auto";
            pre.appendChild(code);
            return Tesserae.UI.Raw(pre);
        }
    }
}
