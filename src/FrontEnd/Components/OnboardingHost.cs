/*
 * Builds and shows a welcome overlay that sits below the home search box. OnboardingHost places an
 * outer stack around a centered inner stack that starts with a title. Callers chain calls that add
 * text and rows of components to the inner stack. Top and Background act on the outer stack's
 * rendered element, Show appends it to the app content stack, and Hide detaches it.
 * OnboardingOverlays.MainIntroAsync fills such a host on the desktop home view and draws hidden
 * LeaderLine arrows from three buttons that appear on hover. It hides the overlay on the start
 * button click or the next navigation.
 */
using System.Runtime.CompilerServices;
using static H5.Core.dom;
using Mosaik.Components;
using Mosaik.Core;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Helpers;
using Mosaik.Helpers.JS;
using Mosaik.Schema;
using System;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using static Tesserae.UI;
using static TNT.T;

namespace Mosaik.FrontEnd.Components
{
    using API = Mosaik.API; // namespace Mosaik.FrontEnd.API would hide Mosaik.API here
  /// <summary>
	/// Displays a welcome onboarding overlay containing sections of content.
	/// </summary>
	public class OnboardingHost
  {
    /// <summary>
    /// _stack holds the content and _outer is the element that gets shown, moved and given the
    /// background, so positioning and background calls target _outer.
    /// </summary>
    readonly Stack _stack;
    readonly Stack _outer;

    public OnboardingHost(string title)
    {
      // Content is capped at 600px wide and takes 99% of the outer stack's height, with the title
      // as its first child.
      _stack = VStack().Class("onboarding-stack").MaxWidth(600.px()).AlignItemsCenter().JustifyContent(ItemJustify.Center).H(99.percent())
        .Add(
          TextBlock(title).SemiBold().TextLeft().XXLarge().Class("onboarding-title").WS().PB(12))
      ;

      _outer = VStack().Class("onboarding-stack-outer").Children(_stack).AlignItemsCenter().JustifyContent(ItemJustify.Center);
    }

    /// <summary>
    /// Add text block to the overlay. If parameter "treatAsHTML" is true, then the text will be parsed as html (a-href)
    /// </summary>
    /// <param name="text"></param>
    /// <param name="treatAsHTML"></param>
    /// <returns></returns>
    public OnboardingHost AddText(string text, bool treatAsHTML = false)
    {
      // treatAsHTML is passed straight to TextBlock, so markup in the text is parsed only when it
      // is true.
      _stack.Add(TextBlock(text, treatAsHTML).Class("onboarding-text").WS());
      return this;
    }

    public OnboardingHost AddHStack(params IComponent[] components)
    {
      // Components sit side by side, left-aligned and vertically centered within a full-width row.
      _stack.Add(HStack().AlignItemsCenter().WS().Children(components).JustifyContent(ItemJustify.Start).Class("onboarding-inner-stack"));
      return this;
    }

    public OnboardingHost Top(int px)
    {
      // Margin and height are set together so the overlay ends at the bottom of the viewport: px =
      // 128 gives a 128px top margin and a height of calc(100vh - 128px). A repeated call
      // overwrites both values.
      _outer.MT(px);
      _outer.Render().style.height = $"calc(100vh - {px}px)";
      return this;
    }

    public OnboardingHost Background(string color1, string color2, string color3)
    {
      // Each call appends another background div holding three circles colored in argument order;
      // earlier backgrounds are not replaced.
      var c1 = Div(_("onboarding-bg-circle onboarding-bg-circle-1"));
      var c2 = Div(_("onboarding-bg-circle onboarding-bg-circle-2"));
      var c3 = Div(_("onboarding-bg-circle onboarding-bg-circle-3"));

      c1.style.backgroundColor = color1;
      c2.style.backgroundColor = color2;
      c3.style.backgroundColor = color3;

      var bg = Div(_("onboarding-bg"), c1, c2, c3);

      _outer.Render().appendChild(bg);
      return this;
    }

    public void Hide()
    {
      // The mounted check lets Hide be called again after the overlay is gone, as happens when the
      // start button and a later navigation both hide it.
      if (_outer.IsMounted())
        _outer.Render().remove();
    }

    public void Show()
    {
      var el = _outer.Render();
      App.AppContentStack.Render().appendChild(el);
    }
  }

  public static class OnboardingOverlays
  {
    /// <summary>
		/// Show the welcome intro as an overlay (based on OnboardingHost)
		/// </summary>
		/// <returns></returns>
		public async static Task MainIntroAsync()
    {
      // All three guards return before any library load or API call: the URL must contain the home
      // route, the home search box must be mounted, and the app must be the desktop build.
      if (!window.location.href.Contains("#/home")) return;

      if (HomeView.SearchBox == null || !HomeView.SearchBox.IsMounted()) return;
      
      
      if (!App.IsDesktopApp) return;

      // The LeaderLine script must be loaded before the mount callback below creates LeaderLine
      // objects.
      await ExternalLibraries.LoadLeaderLineAsync();

      // The returned search hotkey is rendered as key caps further down, with macOS-specific
      // display when the OS is macOS.
      var hotkeys = await API.Desktop.GetHotkeySettings();

      var btnSearch = Button(t("Search")).SetIcon(UIcons.Search).Class("onboarding-line-source-animated").Class("rotate1");
      var btnSidebar = Button(t("Navigate")).SetIcon(UIcons.Sidebar).Class("onboarding-line-source-animated").Class("rotate2");
      var btnOrganize = Button(t("Organize")).SetIcon(UIcons.Apps).Class("onboarding-line-source-animated").Class("rotate3");
      var btnApps = Button(t("Connect")).SetIcon(UIcons.Plug).Class("onboarding-line-source-animated");
      var btnMeet = Button("").ReplaceContent(
        VStack().WS().AlignItemsCenter().Children(
          TextBlock(t("Meet Curiosity")).PT(8).PB(8).SemiBold(),
          Icon(UIcons.Bot).Large()
          )
        ).Class("onboarding-meet-curiosity").PT(64);
      var btnStartUsing = Button("").Class("rocket-btn").ReplaceContent(
        VStack().WS().AlignItemsCenter().Children(
          TextBlock(t("Start using Curiosity")).Class("rocket-text").PT(8).PB(8).SemiBold(),
          Icon(UIcons.Rocket).Large().Class("rocket-up")
          )
        ).Class("onboarding-meet-curiosity").PT(64);


      var keys = Keys.FromExpression(hotkeys.Search, ElectronBridge.OS == OS.MacOS).Large();

      var overlay = new OnboardingHost(t("Welcome to Curiosity,\nit's great to have you here!"));

      overlay.AddText(t("If you're looking to save time, you've come to the right place!\n That's why we built Curiosity: to help you find information and be more productive."));
      overlay.AddText(t("Curiosity has three sections to help you stay on the flow:"));
      overlay.AddHStack(btnSidebar, btnSearch, btnOrganize);
      overlay.AddText(t("You also get a quick access to Curiosity from anywhere by pressing:"));
      overlay.AddHStack(keys);

      // true makes TextBlock parse the anchor as HTML rather than showing the tag as text.
      overlay.AddText(
        t("There's a whole lot more you can do with Curiosity! Discover how to get more productive with our <a href='https://www.youtube.com/channel/CHANNEL_ID'>quick intro videos</a>."),
        true);

      overlay.AddHStack(btnStartUsing);
      // Clicking hides the overlay but leaves the navigation handler subscribed; its later Hide
      // does nothing because of the mounted check.
      btnStartUsing.OnClick(() => overlay.Hide());

      if (Tesserae.UI.Theme.IsLight)
      {
        overlay.Background("#7e2bd1", "#208fd4", "#2d64d1");
      }
      else
      {
        overlay.Background("#563a72", "#b5b9c5", "#354d7d");
      }

      // Places the overlay just below the search box; a box with top 80 and height 48 gives
      // Top(128).
      if(HomeView.SearchBox != null)
      {
        var rect1 = HomeView.SearchBox.Render().getBoundingClientRect().As<DOMRect>();
        overlay.Top((int)(rect1.top + rect1.height));
      }

      // Measures again after 500 ms and overwrites the position, so a search box that moved after
      // the first layout is still followed.
      window.setTimeout((a) =>
      {
        if (HomeView.SearchBox != null)
        {
          var rect1 = HomeView.SearchBox.Render().getBoundingClientRect().As<DOMRect>();
          overlay.Top((int)(rect1.top + rect1.height));
        }
        
      }, 500);


      // The lines are created only after btnSearch is mounted, when the buttons and targets have
      // rendered elements to attach to.
      btnSearch.WhenMounted(() =>
      {
        var endLabel = LeaderLine.CreateCaptionLabel(new LeaderLine.CaptionLabelOptions()
        {
          text = t("Search all you need here"),
          color = "var(--tss-primary-background-color)",
          fontFamily = "",
          fontSize = "14",
          fontWeight = "700",
          outlineColor = "var(--tss-default-background-color)"
        });

        var endLabel2 = LeaderLine.CreateCaptionLabel(new LeaderLine.CaptionLabelOptions()
        {
          text = t("Navigate the app using the sidebar"),
          color = "var(--tss-primary-background-color)",
          fontFamily = "",
          fontSize = "14",
          fontWeight = "700",
          outlineColor = "var(--tss-default-background-color)"
        });

        var endLabel3 = LeaderLine.CreateCaptionLabel(new LeaderLine.CaptionLabelOptions()
        {
          text = t("Organize your data using spaces"),
          color = "var(--tss-primary-background-color)",
          fontFamily = "",
          fontSize = "14",
          fontWeight = "700",
          outlineColor = "var(--tss-default-background-color)"
        });

        // Points at the bottom edge of the search box, 20% in from the left. hide = true keeps the
        // line invisible until hover.
        var line = new LeaderLine(btnSearch, LeaderLine.CreatePointAnchor(HomeView.SearchBox, new LeaderLine.AnchorOptions()
        {
          y="100%",
          x="20%"
        }), new LeaderLine.Options()
        {
          color = "var(--tss-primary-background-color)",
          endPlug = LeaderLine.DashPlug.Arrow1,
          size = 4,
          path = LeaderLine.PathType.Grid,
          hide = true,
          endLabel = endLabel,

          endSocket = LeaderLine.Socket.Bottom
        });

        // Points at the right edge of the current sidebar, 20% down from its top, and arrives from
        // the left socket.
        var line2 = new LeaderLine(btnSidebar, LeaderLine.CreatePointAnchor(App.Sidebar.Current, new LeaderLine.AnchorOptions()
        {
          y = "20%",
          x = "100%"
        }), new LeaderLine.Options()
        {
          color = "var(--tss-primary-background-color)",
          endPlug = LeaderLine.DashPlug.Arrow1,
          size = 4,
          path = LeaderLine.PathType.Grid,
          hide = true,
          endLabel = endLabel2,

          endSocket = LeaderLine.Socket.Left
        });

        // Targets the rendered spaces navigation element directly and leaves from the bottom of
        // the Organize button.
        var line3 = new LeaderLine(btnOrganize, App.Sidebar.CurrentSpacesNav.CurrentRendered, new LeaderLine.Options()
        {
          color = "var(--tss-primary-background-color)",
          endPlug = LeaderLine.DashPlug.Arrow1,
          size = 4,
          path = LeaderLine.PathType.Grid,
          hide = true,
          endLabel = endLabel3,

          startSocket = LeaderLine.Socket.Bottom
        });

        // Each button shows its own line on mouse enter and hides it on mouse leave.
        btnSearch.Render().onmouseenter += e => line.Show();
        btnSearch.Render().onmouseleave += e => line.Hide();

        btnSidebar.Render().onmouseenter += e => line2.Show();
        btnSidebar.Render().onmouseleave += e => line2.Hide();

        btnOrganize.Render().onmouseenter += e => line3.Show();
        btnOrganize.Render().onmouseleave += e => line3.Hide();

        // Removing btnSearch removes all three lines, so hiding the overlay also clears the
        // arrows.
        btnSearch.WhenRemoved(() =>
        {
          line.Remove();
          line2.Remove();
          line3.Remove();
        });
      });




      overlay.Show();

      

      // HideWelcome unsubscribes itself, so the overlay is hidden on the first navigation only and
      // the handler does not pile up.
      App.onNavigated += HideWelcome;

      void HideWelcome()
      {
        
        overlay.Hide();
        App.onNavigated -= HideWelcome;
      }
    }
  }
}
