/*
 * Defines one command-palette entry: a name, a shortcut, an action and an icon, shown as a
 * clickable row. Each public constructor sets these values, builds the icon and then calls
 * CreateContainer, which lays out the row from Icon, Name and the shortcut keys. Clicking the row,
 * the modal button or the context-menu item goes through RaiseClick, which runs Action and then
 * AfterClick. The fluent methods set flags and return the same instance for chaining. ScoreAgainst
 * ranks the entry against search text, and IsActive moves the highlight and scrolls to it.
 */
using H5;
using System.Linq;
using Mosaik.FrontEnd;
using Tesserae;
using static H5.Core.dom;
using Mosaik.Schema;

#pragma warning disable CS0201, IDE0051
namespace Mosaik
{
    public sealed class CommandDefinition : IComponent {
        private IComponent _container;

        private string _name;

        public string Name {get => _name; set => _name = value; }
        private string _shortCode;

        public string ShortCode {get => _shortCode; set => _shortCode = value; }
        private System.Action _action;

        public System.Action Action {get => _action; set => _action = value; }
        private IComponent _icon;

        public IComponent Icon {get => _icon; set => _icon = value; }
        private bool _isOpenNode;

        /// <summary>
        /// Only IsOpenCommand sets this to true.
        /// </summary>
        public bool IsOpenNode {get => _isOpenNode; private set => _isOpenNode = value; }

        private System.Action _afterClick;

        /// <summary>
        /// The setter is public but the getter is private, so callers can attach a hook that only
        /// RaiseClick reads.
        /// </summary>
        public System.Action AfterClick {private get => _afterClick; set => _afterClick = value; }

        private bool _closeAfter;

        /// <summary>
        /// Every public constructor sets this to true, and DoNotCloseSearchBoxAfter clears it.
        /// </summary>
        public bool CloseAfter {get => _closeAfter; private set => _closeAfter = value; }
        private bool _showOnViewAndPreview;

        public bool ShowOnViewAndPreview {get => _showOnViewAndPreview; private set => _showOnViewAndPreview = value; }
        private string _uniqueID;

        /// <summary>
        /// ShowForMultiSelection sets this together with IsMultiSelectionCompatible.
        /// </summary>
        internal string UniqueID {get => _uniqueID; private set => _uniqueID = value; }

        private bool _isMultiSelectionCompatible;

        internal bool IsMultiSelectionCompatible {get => _isMultiSelectionCompatible; private set => _isMultiSelectionCompatible = value; }

        private Schema.Node _relatedNode;

        internal Schema.Node RelatedNode {get => _relatedNode; private set => _relatedNode = value; }

        private System.Action<Schema.Node[]> _multiSelectionHandler;

        internal System.Action<Schema.Node[]> MultiSelectionHandler {get => _multiSelectionHandler; private set => _multiSelectionHandler = value; }


        public bool AICommand {
            get
            {                
                return _aiCommand;
            }
            private set
            {                
                _aiCommand = value;
            }
        }

        private bool _aiCommand;

        /// <summary>
        /// Only CloneForMulti uses this. It does not call CreateContainer, so the caller must do
        /// that after setting the properties, or Render will find _container null.
        /// </summary>
        private CommandDefinition() { 
            
        }

        public CommandDefinition(string name, string shortCode, Language languageIcon, System.Action action) {
            this.CloseAfter = true;
            Name = name;
            ShortCode = shortCode;
            Action = action;
            // Each constructor builds the icon at a fixed width of 32 with 12 on each side, so
            // names line up across rows whatever the icon kind. Icon and Name must be set before
            // CreateContainer, which reads them.
            Icon = UI.Raw(Languages.GetFlag(languageIcon, false)).W(32).ML(12).MR(12);
            CreateContainer();
        }

        public CommandDefinition(string name, string to, UIcons icon, System.Action onClick) {
            // to is the command's shortcut, onClick what it does.
            var shortCode = to; var action = onClick;
            this.CloseAfter = true;
            Name = name;
            ShortCode = shortCode;
            Action = action;
            Icon = UI.Icon(icon).TextCenter().W(32).ML(12).MR(12);
            CreateContainer();
        }

        public CommandDefinition(string name, string shortCode, Emoji icon, System.Action action) {
            this.CloseAfter = true;
            Name = name;
            ShortCode = shortCode;
            Action = action;
            Icon = UI.Icon(icon, TextSize.Medium).TextCenter().W(32).ML(12).MR(12);
            CreateContainer();
        }

        public CommandDefinition(string name, string shortCode, string icon, System.Action action) {
            this.CloseAfter = true;
            Name = name;
            ShortCode = shortCode;
            Action = action;
            Icon = UI.Icon(icon).TextCenter().W(32).ML(12).MR(12);
            CreateContainer();
        }

        public CommandDefinition ShowAlsoOnViewAndPreview() {
            this.ShowOnViewAndPreview = true;
            return this;
        }

        public CommandDefinition IsAICommand()
        {
            this.AICommand = true;
            return this;
        }

        /// <summary>
        /// This overload leaves MultiSelectionHandler and RelatedNode null.
        /// </summary>
        public CommandDefinition ShowForMultiSelection(string uniqueID) {
            this.UniqueID = uniqueID;
            this.IsMultiSelectionCompatible = true;
            return this;
        }

        public CommandDefinition ShowForMultiSelection(string uniqueID, Schema.Node relatedNode, System.Action<Schema.Node[]> handleMulti) {
            this.UniqueID = uniqueID;
            this.IsMultiSelectionCompatible = true;
            this.MultiSelectionHandler = handleMulti;
            this.RelatedNode = relatedNode;
            return this;
        }

        public CommandDefinition FlipIcon()
        {
            // The class is added to the same Icon component that CreateContainer already placed in
            // the row.
            _ = this.Icon.Class("ff-flip-vertical");
            return this;
        }

        public CommandDefinition DoNotCloseSearchBoxAfter() {
            CloseAfter = false;
            return this;
        }

        private void CreateContainer()
        {
            _container = UI.Button("").Class("command-definition").NoPadding().NoMargin()
                .RemoveClass("tss-default-component-margin").WS().TextLeft()
                .ReplaceContent(UI.HStack().WS().AlignItemsCenter().Children(
                    Icon,
                    UI.TextBlock(Name).W(10).Grow(1).Ellipsis(),
                    GetKeys().PR(16)
                ))
                .OnClick(() => RaiseClick());
        }

        /// <summary>
        /// The rendered icon element is deep-cloned because appending the original DOM node here
        /// would move it out of the palette row.
        /// </summary>
        internal Button ToModalCommand() {
            return UI.Button("").LessPadding().ReplaceContent(
                UI.Raw(((Icon.Render().cloneNode(true)) as HTMLElement)))
                .OnClick(() => RaiseClick())
                .Tooltip(Name);
        }

        /// <summary>
        /// Action is called with no null check. AfterClick runs only when set, and always after
        /// Action.
        /// </summary>
        public void RaiseClick() {
            Action();
            AfterClick?.Invoke();
        }

        /// <summary>
        /// The key hint is built from ShortCode, with a flag telling whether the desktop bridge
        /// reports macOS.
        /// </summary>
        private IComponent GetKeys() => FrontEnd.Components.Keys.FromExpression(ShortCode, FrontEnd.Desktop.ElectronBridge.OS == FrontEnd.Desktop.OS.MacOS);

        public bool IsActive {
            // The active state lives only in the CSS class on the rendered element, with no
            // separate field.
            get => _container.Render().classList.contains("rendered-search-result-active");
            set {
                var element = _container.Render();
                if (value) {
                    element.classList.add("rendered-search-result-active");
                    // scrollIntoViewIfNeeded is not available in every browser, so the standard
                    // scrollIntoView is used if the call throws.
                    try {
                        element.scrollIntoViewIfNeeded();
                    } catch {
                        element.scrollIntoView();
                    }
                }
                else {
                    element.classList.remove("rendered-search-result-active");
                }
            }
        }

        public HTMLElement Render() => _container.Render();

        /// <summary>
        /// The shortcut competes only for terms of one or two characters when ShortCode is
        /// non-empty. Otherwise its candidate is -1 and Max returns the name score. For example,
        /// "open" (length 4) gives Score(Name, "open"), while "op" takes the higher of the shortcut
        /// and name scores.
        /// </summary>
        internal float ScoreAgainst(string term) {
            return System.Math.Max((ShortCode.Length > 0 && term.Length > 0 && term.Length <= 2) ? CommandScore.Score(ShortCode, term) : -1f, CommandScore.Score(Name, term));
        
        }

        internal CommandDefinition IsOpenCommand() {
            this.IsOpenNode = true;
            return this;
        }

        /// <summary>
        /// The clone keeps the look and the multi-selection settings but runs multiAction.
        /// CloseAfter, IsOpenNode, AICommand and RelatedNode are not copied, so they stay false or
        /// null.
        /// </summary>
        internal CommandDefinition CloneForMulti(System.Action multiAction)
        {
            var clone = new CommandDefinition() {
                Name = Name,
                Action = multiAction,
                ShortCode = ShortCode,
                Icon = Icon,
                UniqueID = UniqueID,
                IsMultiSelectionCompatible = IsMultiSelectionCompatible,
                ShowOnViewAndPreview = ShowOnViewAndPreview,
                MultiSelectionHandler = MultiSelectionHandler
            };
            clone.CreateContainer();
            return clone;
        }

        /// <summary>
        /// This builds a separate, smaller row with no key hint: the icon width is 24 and the name
        /// uses tiny text. Clicking it still goes through RaiseClick.
        /// </summary>
        internal ContextMenu.Item AsContextMenuItem() => UI.ContextMenuItem(UI.Button("").Class("command-definition").NoPadding().NoMargin()
                .RemoveClass("tss-default-component-margin").WS().TextLeft()
                .ReplaceContent(UI.HStack().WS().AlignItemsCenter().Children(
                    Icon.W(24),
                    UI.TextBlock(Name).W(10).Grow(1).Ellipsis().Tiny()
                )))
                .OnClick(() => RaiseClick());
    }
}
