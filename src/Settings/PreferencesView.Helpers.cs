using System.Threading.Tasks;
using Mosaik.API;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Schema;
using Tesserae;
using UID;
using static H5.Core.dom;
using static TNT.T;

namespace Mosaik.Settings
{
    public partial class PreferencesView
    {
        /// <summary>Delay in ms before a tooltip shows on controls that sit in scrolling areas.</summary>
        const int SCROLL_DELAY = 500;

        /// <summary>Lists the first hundred nodes the user has hidden.</summary>
        static void ShowHiddenItemsModal()
        {
            Tesserae.UI.Modal(Tesserae.UI.TextBlock(t("Hidden Items")).SemiBold().Medium())
                .ShowCloseButton()
                .Content(UI.NeighborsLinks(async () => new ReadOnlyArray<UID128>((await Nodes.GetHiddenNodesAsync(0, 100)).Hidden),
                    showIfNone: () => Tesserae.UI.TextBlock(t("No hidden items.")).Secondary(), wrap: true, maxItemsToShow: 100))
                .Show();
        }

        /// <summary>
        /// Scales the whole interface by setting the root font size; Normal restores the default.
        /// </summary>
        public static void SetScaleFactor(ScaleFactor scaleFactor)
        {
            string size;
            switch (scaleFactor)
            {
                case ScaleFactor.Tiny:    size = "80%";   break;
                case ScaleFactor.Smaller: size = "87.5%"; break;
                case ScaleFactor.Small:   size = "93.75%"; break;
                case ScaleFactor.Large:   size = "112.5%"; break;
                case ScaleFactor.Larger:  size = "125%";  break;
                default:                  size = "";      break;
            }
            document.documentElement.style.fontSize = size;
        }

        /// <summary>
        /// Seven quick clicks on the component ask the desktop shell to open its developer tools;
        /// outside the shell the clicks do nothing.
        /// </summary>
        public static T HookClickToOpenDevTools<T>(T component) where T : IComponent
        {
            var clicks = 0;
            double resetTimer = 0;
            component.Render().addEventListener("click", () =>
            {
                clicks++;
                window.clearTimeout(resetTimer);
                resetTimer = window.setTimeout(_ => clicks = 0, 1000);
                if (clicks >= 7)
                {
                    clicks = 0;
                    if (ElectronBridge.IsRunningOnElectron())
                        H5.Script.Write("window.ipcRenderer.send('open-dev-tools');");
                }
            });
            return component;
        }

        /// <summary>
        /// What AI Search brings; with showLearnMore a button opens the feature page.
        /// </summary>
        public static IComponent AISearchBenefits(bool showLearnMore)
        {
            return UI.EmptyBenefits(t("AI Search"), "./assets/img/icons/ai.svg",
                t("Search by meaning, not only by keywords"),
                t("Find similar documents and emails"),
                t("Ask questions in your own words"),
                t("Runs on your device"),
                showLearnMore ? Tesserae.UI.Button(t("Learn More")).OnClick(() => ElectronBridge.OpenNewWindow("https://nimbus.example/ai-search", true)) : Tesserae.UI.Empty(),
                UIcons.MagicWand, UIcons.Search, UIcons.Bulb, UIcons.Computer);
        }

        /// <summary>
        /// What the clipboard history brings.
        /// </summary>
        public static IComponent ClipboardBenefits()
        {
            return UI.EmptyBenefits(t("Clipboard History"), "./assets/img/icons/clipboard.svg",
                t("Keep everything you copy"),
                t("Search your clipboard history"),
                t("Paste earlier items in a click"),
                t("Stays on your device"),
                Tesserae.UI.Empty(),
                UIcons.Copy, UIcons.Search, UIcons.Clipboard, UIcons.Computer);
        }
    }
}
