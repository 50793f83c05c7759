/*
 * Keeps a static registry of UI tips and shows them as short guided tours. Components register a
 * tip with the element it should point at. Each registration restarts a one-second debounce. When
 * the timer fires, queued tips whose hosts are mounted and visible are collected, ordered by
 * screen position, numbered and shown one at a time. The queue is filled by FetchTips from the
 * API. Tips are marked as viewed through the API, and a "user-tips-delay" timestamp in UserStorage
 * holds back further tours for a while.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TNT;
using Tesserae;
using static Tesserae.UI;
using Tessa = Tesserae;
using H5;
using H5.Core;
using UID;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Core;
using Mosaik.FrontEnd.Components;
using Mosaik.Helpers;
using static TNT.T;
using Mosaik.FrontEnd.Desktop;

namespace Mosaik.FrontEnd.Components
{
    using API = Mosaik.API; // namespace Mosaik.FrontEnd.API would hide Mosaik.API here
  public static class Tutorial
  {
    #region Lifecycle Management

    /// <summary>
    /// Makes eligible for tip display.
    /// This is a registry function, not a render function; this
    /// tool doesn't manage mounting behavior, it is here because this part is like a stateful component,
    /// but without render behavior
    /// </summary>
    /// <param name="once">When false, finishing the tip does not mark it as viewed, so it can show again.</param>
    /// <param name="acknowledgable">When false, the tip counts as viewed as soon as it shows, without waiting for the user to acknowledge it.</param>
    /// <param name="unique">When true, the tip is shown on its own, never as one step of a tour of several tips.</param>
    public static void RegisterTip(Schema.UserTips forTip, IComponent host, TutorialItem tipItem, bool onlyDesktop = false, bool once = true, bool acknowledgable = true, bool unique = false)
    {
      // The same IsAppCommandBar check guards DebounceShowTips and FetchTips, so nothing is
      // registered, queued or shown in that mode.
      if (SearchBoxComponent.IsAppCommandBar) return;

      if (host == null) return;

      if (onlyDesktop)
      {
        if (!App.IsDesktopApp)
          return;
      }

      // The host is added to a script array kept on its rendered element under "TUTORIAL_HOST".
      // The first registration creates a one-item array, and later ones spread the old array and
      // append, so one element can carry several hosts.
      var el = host.Render();
      if (Script.IsUndefined(el["TUTORIAL_HOST"]))
        el["TUTORIAL_HOST"] = Script.Write("[{0}]", host);
      else
        el["TUTORIAL_HOST"] = Script.Write("[...{0}, {1}]", el["TUTORIAL_HOST"], host);

      // Registering the same tip again replaces its item and host. The host is held weakly, so the
      // registry does not keep a removed component alive.
      _tutorialItems[forTip] = tipItem;
      _tutorialItemsHosts[forTip] = new WeakRef<IComponent>(host);
      // Each flag set is updated in both directions, so the flags from the latest registration
      // always win over earlier ones.
      if (once) _repeatableTips.Remove(forTip); else _repeatableTips.Add(forTip);
      if (acknowledgable) _viewedOnShowTips.Remove(forTip); else _viewedOnShowTips.Add(forTip);
      if (unique) _uniqueTips.Add(forTip); else _uniqueTips.Remove(forTip);

      // Errors from scheduling are only logged, so registering a tip never fails because of them.
      try
      {
        DebounceShowTips();
      }
      catch (Exception ex)
      {
        dom.console.log(ex);
      }
    }

    /// <summary>
    /// Shows a tip on demand. It clears the stored delay so the timestamp check passes, and it
    /// passes triggeredDebug so nothing is marked viewed and skipped tips are logged.
    /// </summary>
    public static void TriggerDebug(Schema.UserTips userTip)
    {
      if (!_tutorialItems.ContainsKey(userTip))
      {
        UI.Toast().Information($"Can't show this tip on this page. Element to hook the tip is not present.");
        return;
      }

      if (_currentlyShowing)
      {
        UI.Toast().Information($"A tip is already showing.");
        return;
      }
      UserStorage.Clear("user-tips-delay");
      _userTipsQueue.Add(userTip);
      DebounceShowTips(true);
    }

    /// <summary>
    /// Each call cancels the pending timer and starts a new one, so a burst of registrations leads
    /// to one pass. It does nothing while a tip is showing or while the stored delay lies in the
    /// future.
    /// </summary>
    private static void DebounceShowTips(bool triggeredDebug = false)
    {
      if (_currentlyShowing) return;

      dom.window.clearTimeout(_debounceShowTips);

      if (SearchBoxComponent.IsAppCommandBar) return;

      var value = UserStorage.Get("user-tips-delay");
      if (!string.IsNullOrEmpty(value))
      {
        // The delay is written with the "u" format. A value that fails to parse counts as no
        // delay.
        if (DateTime.TryParse(value, out var time))
        {
          if (DateTime.UtcNow < time)
          {
            return;
          }
        }
      }

      _debounceShowTips = dom.window.setTimeout(_ =>
      {
        // While a modal or dialog is open the pass ends without changes, and the queue waits for
        // the next call.
        if (dom.document.getElementsByClassName("tss-modal").length > 0)
          return;
        if (dom.document.getElementsByClassName("tss-dialog").length > 0)
          return;

        var tutorialItemsToShow = new List<(Schema.UserTips tip, TutorialItem tutorialItem, dom.DOMRect rect)>();
        // The queue is walked in insertion order. Tips with no registered item, or whose host is
        // gone, unmounted or collapsed, stay queued for a later pass.
        foreach (var t in _userTipsQueue)
        {
          if (_tutorialItems.TryGetValue(t, out var tutorialItem))
          {
            if (!_tutorialItemsHosts.TryGetValue(t, out var tutorialItemHost))
            {
              if (triggeredDebug)
              {
                dom.console.log("No host item found for tip");
              }
              continue;
            }
            var host = tutorialItemHost.Deref();
            if (host == null || !UI.IsMounted(host))
            {
              if (triggeredDebug)
              {
                dom.console.log("Host was null or not mounted");
                dom.console.log(host);
              }
              continue;
            }

            var el = host.Render();

            if (IsCollapsed(el))
            {
              if (triggeredDebug)
              {
                dom.console.log("Element was collaped");
                dom.console.log(el);
              }
              continue;
            }

            // A unique tip makes a tour of its own: it is left queued while other tips are
            // gathered, and when it comes first no other tip joins it.
            var unique = _uniqueTips.Contains(t);
            if (unique && tutorialItemsToShow.Count > 0) continue;

            tutorialItem.ForTip = t;
            if (tutorialItem.ForHookedElement)
            {
              tutorialItem.HostItem = host;
            }

            // Items without a host get a null rect, and SortTutorialItems puts them first, so no
            // distance is ever computed for them.
            tutorialItemsToShow.Add((t, tutorialItem, tutorialItem.HostItem?.Render()?.getBoundingClientRect()?.As<dom.DOMRect>()));
            if (unique) break;

            // The check runs after an add, so a tour holds at most five tips. When that cap is
            // hit, a 30-minute delay is stored. For example, 8 eligible tips give a tour of 5, and
            // 3 stay queued.
            if (tutorialItemsToShow.Count > 4)
            {
              UserStorage.Set("user-tips-delay", DateTime.UtcNow.AddMinutes(30).ToString("u"));
              break;
            }
          }
        }

        if (tutorialItemsToShow.Count > 0)
        {
          // Numbering happens after sorting, so "n of Total" follows the order shown. Tips in the
          // tour leave the queue and are not picked up again by a later pass.
          tutorialItemsToShow = SortTutorialItems(tutorialItemsToShow);
          for (var i = 0; i < tutorialItemsToShow.Count; i++)
          {
            tutorialItemsToShow[i].tutorialItem.Index = i;
            tutorialItemsToShow[i].tutorialItem.Total = tutorialItemsToShow.Count;

            _userTipsQueue.Remove(tutorialItemsToShow[i].tip);
          }
          ShowNext(tutorialItemsToShow, 0, triggeredDebug);
        }
      }, 1000);
    }

    /// <summary>
    /// Hostless items come first, in their given order. The rest form a greedy nearest-neighbour
    /// chain that starts at the first hosted item. The input list is emptied of hosted items. For
    /// example, rects at x=0, 500 and 100 on one row give the order 0, 100, 500.
    /// </summary>
    private static List<(Schema.UserTips tip, TutorialItem tutorialItem, dom.DOMRect rect)> SortTutorialItems(
        List<(Schema.UserTips tip, TutorialItem tutorialItem, dom.DOMRect rect)> items)
    {
      var sorted = new List<(Schema.UserTips tip, TutorialItem tutorialItem, dom.DOMRect rect)>();

      // Move items without a host item to sorted list first
      foreach (var item in items)
      {
        if (item.tutorialItem.HostItem == null)
        {
          sorted.Add(item);
        }
      }
      items.RemoveAll(p => p.tutorialItem.HostItem == null);

      if (items.Count > 0)
      {
        var current = items[0];
        items.RemoveAt(0);
        sorted.Add(current);

        while (items.Count > 0)
        {
          var nearestIndex = FindNearestNeighbor(current, items);
          var nearest = items[nearestIndex];
          sorted.Add(nearest);
          items.RemoveAt(nearestIndex);
          current = nearest;
        }
      }

      return sorted;
    }

    /// <summary>
    /// Compares squared distances between top-left corners, which keeps the same order as true
    /// distance without a square root. The strict comparison means ties go to the earliest index.
    /// </summary>
    private static int FindNearestNeighbor(
        (Schema.UserTips, TutorialItem tutorialItemWithoutHost, dom.DOMRect) current,
        List<(Schema.UserTips tip, TutorialItem tutorialItem, dom.DOMRect rect)> items)
    {
      var minDistance = double.MaxValue;
      var nearestIndex = 0;

      for (var i = 0; i < items.Count; i++)
      {
        var (_, _, rect) = items[i];
        var dx = rect.x - current.Item3.x;
        var dy = rect.y - current.Item3.y;
        var distance = dx * dx + dy * dy;

        if (distance < minDistance)
        {
          minDistance = distance;
          nearestIndex = i;
        }
      }

      return nearestIndex;
    }

    /// <summary>
    /// Walks from the element up through all its ancestors. Any fade or collapse container without
    /// "tss-show" counts as hidden.
    /// </summary>
    private static bool IsCollapsed(dom.HTMLElement el)
    {
      while (el != null)
      {
        if (el.classList.contains("tss-fade") || el.classList.contains("tss-collapse"))
        {
          if (!el.classList.contains("tss-show"))
          {
            return true;
          }
        }
        el = el.parentElement;
      }

      return false;
    }

    /// <summary>
    /// _readingTips is set inside the task, so while one fetch is running a later one returns at
    /// once. The queue is cleared before the user check, so with no user it stays empty. Fetching
    /// does not start a display pass; the next registration does.
    /// </summary>
    public static void FetchTips()
    {
      if (SearchBoxComponent.IsAppCommandBar) return;

      Task.Run(async () =>
      {
        if (_readingTips) return;
        _readingTips = true;
        try
        {
          _userTipsQueue.Clear();
          if (UID128.IsNull(CurrentUser.UID)) return;

          var result = await API.UI.GetUserTipsToDisplay();
          foreach (var item in result)
          {
            _userTipsQueue.Add(item);
          }
        }
        finally
        {
          _readingTips = false;
        }
      }).FireAndForget();
    }

    /// <summary>
    /// Tips waiting to be shown, in server order. Entries leave only when they join a tour or when
    /// FetchTips clears the queue.
    /// </summary>
    private static OrderedSet<Schema.UserTips> _userTipsQueue = new OrderedSet<Schema.UserTips>();
    private static Dictionary<Schema.UserTips, TutorialItem> _tutorialItems = new Dictionary<Schema.UserTips, TutorialItem>();
    private static Dictionary<Schema.UserTips, WeakRef<IComponent>> _tutorialItemsHosts = new Dictionary<Schema.UserTips, WeakRef<IComponent>>();
    private static HashSet<Schema.UserTips> _repeatableTips = new HashSet<Schema.UserTips>();
    private static HashSet<Schema.UserTips> _viewedOnShowTips = new HashSet<Schema.UserTips>();
    private static HashSet<Schema.UserTips> _uniqueTips = new HashSet<Schema.UserTips>();
    /// <summary>
    /// Set while a tip is on screen. It blocks DebounceShowTips and TriggerDebug and is released by
    /// every way a tip can end.
    /// </summary>
    private static bool _currentlyShowing = false;
    /// <summary>
    /// Timer handle used to cancel the pending pass.
    /// </summary>
    private static double _debounceShowTips = 0;
    private static bool _readingTips = false;

    /// <summary>
    /// Shows the item at index with three callbacks: next or done, the close X, and a passive hide.
    /// The next callback hides the item and calls this method again for the following index.
    /// </summary>
    private static void ShowNext(List<(Schema.UserTips tip, TutorialItem tutorialItem, dom.DOMRect rect)> tutorialItemsToShow, int index, bool triggeredDebug)
    {
      var (tip, item, _) = tutorialItemsToShow[index];

      Action showNext = null, endTourClick = null, closingX = null;

      // A passive hide only releases the lock. It does not mark the tip as viewed or store a
      // delay.
      closingX = () => _currentlyShowing = false;

      showNext = () =>
      {
        item.Hide();
        index++;
        // Tips that are repeatable, or that were already marked when shown, are not marked again
        // here.
        if (!triggeredDebug)
          if (!_repeatableTips.Contains(tip) && !_viewedOnShowTips.Contains(tip))
            API.UI.MarkUserTipAsViewed(tip).FireAndForget();

        // After the last tip, the lock is released and the next tour waits at least 30 minutes.
        if (index >= tutorialItemsToShow.Count)
        {
          _currentlyShowing = false;
          UserStorage.Set("user-tips-delay", DateTime.UtcNow.AddMinutes(30).ToString("u"));
          return;
        }

        _currentlyShowing = true;
        ShowNext(tutorialItemsToShow, index, triggeredDebug);
      };

      // The close X ends the whole tour. It marks every tip in the tour as viewed, including ones
      // not yet shown, and holds back tours for one day.
      endTourClick = () =>
      {
        item.Hide();

        if (!triggeredDebug)
        {
          foreach (var (tip2, _, _) in tutorialItemsToShow)
          {
            API.UI.MarkUserTipAsViewed(tip2).FireAndForget(); ;
          }
        }
        UserStorage.Set("user-tips-delay", DateTime.UtcNow.AddDays(1).ToString("u"));
        _currentlyShowing = false;
      };

      _currentlyShowing = true;
      // If Show fails, the rest of the tour is dropped. Those tips already left the queue, so they
      // come back only through a later FetchTips.
      if (!item.Show(showNext, endTourClick, closingX))
      {
        // no shown tip, don't lock everything down
        _currentlyShowing = false;
      }
      else if (!triggeredDebug && _viewedOnShowTips.Contains(tip) && !_repeatableTips.Contains(tip))
      {
        API.UI.MarkUserTipAsViewed(tip).FireAndForget();
      }
    }

    /// <summary>
    /// Checks registration only; the host may no longer be mounted.
    /// </summary>
    internal static bool IsAvailableNow(Schema.UserTips t)
    {
      return _tutorialItems.ContainsKey(t);
    }

    #endregion
  }

  /// <summary>
  /// Built only through Tooltip or Modal. Tutorial fills in the internal properties before calling
  /// Show.
  /// </summary>
  public class TutorialItem
  {
    private string _title;
    private string _description;
    private string _imgUrl;
    private string _color;
    private IComponent[] _actions;

    #region Builder

    private TutorialItem() { }

    /// <param name="actions">Extra buttons shown before Next / Got it, for the user to act on the tip straight away.</param>
    public static TutorialItem Tooltip(string title, string description, string imgUrl = null, string color = null, IComponent[] actions = null)
    {
      // ForHookedElement makes DebounceShowTips set HostItem to the registering host, which picks
      // the tooltip path in Show. Modal leaves it false, so HostItem stays null and the modal path
      // is used.
      var tip = new TutorialItem
      {
        _title = title,
        _description = description,
        _imgUrl = imgUrl,
        _color = color ?? "var(--tss-primary-background-color)",
        _actions = actions,
        ForHookedElement = true,
      };
      return tip;
    }

    public static TutorialItem Modal(string title, string description, string imgUrl)
    {
      var tip = new TutorialItem
      {
        _title = title,
        _description = description,
        _imgUrl = imgUrl,
      };
      return tip;
    }

    #endregion

    #region Lifecycle Management

    internal Schema.UserTips ForTip { get; set; }
    internal IComponent HostItem { get; set; }
    internal bool ForHookedElement { get; set; }
    /// <summary>
    /// Zero-based position in the tour, set together with Total after sorting. The button reads
    /// "Next" until Index reaches Total - 1.
    /// </summary>
    internal int Index { get; set; }
    internal int Total { get; set; }
    /// <summary>
    /// Set only when Show succeeds; stays null before that.
    /// </summary>
    internal Action Hide { get; set; }

    /// <summary>
    /// Only returns false if the element we try to hook onto is not rendered on screen
    /// or is rendered out of the screen
    /// </summary>
    public bool Show(Action onNextOrDone, Action onXClick, Action onPassivelyHidden)
    {
      // Scrolling comes before measuring, so the rect reflects the scrolled position.
      if (HostItem != null)
      {
        if (!UI.IsMounted(HostItem))
        {
          return false;
        }
        var hostRenderElement = HostItem.Render();
        hostRenderElement.scrollIntoViewIfNeeded();
        var rect = hostRenderElement.getBoundingClientRect().As<dom.DOMRect>();

        // see if the element is visible; only show tip if it is visible
        var vph = Math.Max(dom.document.documentElement.clientHeight, dom.window.innerHeight);
        // The element is ready unless it lies wholly above the viewport or its top is at or below
        // the viewport height. For example, with vph 800, a top of 820 is not ready.
        var elementReady = !(rect.bottom < 0 || rect.top - vph >= 0);

        if (!elementReady) return false;

        Action hideInner = null;
        // With an image, the CSS variable takes the tip colour; otherwise it takes the tooltip
        // background. The mount handler below sets it again once the arrow position is known.
        dom.document.documentElement.style.setProperty("--tippy-js-custom",
          _imgUrl != null ? _color : "var(--tss-tooltip-background-color)");

        var placement = TooltipPlacement.Bottom;
        // For example, with innerWidth 1200, rect.right 300 gives 660 > 600, so BottomEnd. A
        // rect.left of 200 then gives 200 - 360 < 0, so BottomStart.
        if (rect.right + 360 > dom.window.innerWidth / 2)
        {
          placement = TooltipPlacement.BottomEnd;
        }
        if (placement == TooltipPlacement.BottomEnd && rect.left - 360 < 0)
        {
          placement = TooltipPlacement.BottomStart;
        }

        var tipContent = WrapInClosingX(
          UI.VStack()
            .W(350)
            .Children(
              UI.If(!string.IsNullOrEmpty(_imgUrl),
                UI.Raw(
                  UI.Div(
                    _(
                      "tutorial-image-wrap",
                      styles: s => s.backgroundColor = _color
                    ),
                    UI.Image(_(src: _imgUrl))
                  )
                )
              ),
              UI.TextBlock(_title)
                .Padding("18px 18px 12px 18px")
                .MediumPlus()
                .SemiBold(),
              UI.TextBlock(_description)
                .Padding("12px 18px 12px 18px")
                .Wrap()
                .Class("tutorial-description"),
              UI.HStack()
                .AlignItemsCenter()
                .JustifyContent(ItemJustify.End)
                .Padding("12px 18px 12px 18px")
                .Children(
                  UI.HStack().AlignItemsCenter().Children(_actions ?? Array.Empty<IComponent>()),
                  UI.Button(Index < Total - 1 ? t("Next") : t("Got it"))
                    .OnClick(onNextOrDone),
                  UI.If(Total > 1, UI.TextBlock(t($"{Index + 1} of {Total}")).Small())
                )
            ), onXClick);
        // Once mounted, an overlay at z-index 9998 is added to the body and removed together with
        // the tip. If the arrow sits in the upper half of the box, next to the image band, it
        // takes the image colour; otherwise it takes the tooltip background.
        tipContent.WhenMounted(() =>
        {
          var layerToRemove = UI.Div(_("tss-modal-overlay"));
          layerToRemove.style.zIndex = "9998";
          dom.document.body.appendChild(layerToRemove);
          tipContent.WhenRemoved(() => layerToRemove.remove());
          // The tippy box is taken as two levels above the rendered content, and the arrow is
          // looked up among the box parent's descendants.
          var tippyBox = tipContent.Render()?.parentElement?.parentElement;
          var tippyArrow = tippyBox.parentElement.getElementsByClassName("tippy-arrow")[0];
          var tippyBoxRect = tippyBox.getBoundingClientRect().As<dom.DOMRect>();
          var tippyArrowRect = tippyArrow.getBoundingClientRect().As<dom.DOMRect>();
          if (tippyArrowRect.top < tippyBoxRect.top + tippyBoxRect.height / 2)
            dom.document.documentElement.style.setProperty("--tippy-js-custom",
              string.IsNullOrEmpty(_imgUrl) || string.IsNullOrEmpty(_color)
                ? "var(--tss-tooltip-background-color)"
                : _color);
          else
            dom.document.documentElement.style.setProperty("--tippy-js-custom",
              "var(--tss-tooltip-background-color)");
        });

        // hideInner is filled by this call and captured by Hide, so Tutorial can close the tooltip
        // later. The hide callback is reported as a passive hide.
        Tippy.ShowFor(HostItem,
          tipContent,
          out hideInner,
          TooltipAnimation.Fade,
          placement,
          0,
          100000,
          380,
          true,
          "js-customized",
          false,
          () =>
          {
            onPassivelyHidden();
          },
          () => false);
        Hide = () =>
        {
          hideInner?.Invoke();
        };

        return true;
      }
      else
      {
        // Without a host the tip is a modal. Light dismiss and OnHide report a passive hide, and
        // custom actions and colour are not rendered.
        var modal = new Modal()
          .W(700)
          .NoContentPadding()
          .LightDismiss()
          .OnHide(_ => onPassivelyHidden());
        modal.Content(
          WrapInClosingX(UI.VStack().Children(
            UI.Image(_imgUrl)
              .H(350)
              .WS()
              .Cover()
              .Position("left top"),
            UI.TextBlock(_title)
              .SetTextAlign(TextAlign.Center)
              .Padding("18px 18px 12px 18px")
              .Large()
              .SemiBold(),
            UI.TextBlock(_description)
              .SetTextAlign(TextAlign.Center)
              .Padding("12px 18px 12px 18px")
              .Wrap(),
            UI.HStack()
              .AlignItemsCenter()
              .JustifyContent(ItemJustify.End)
              .Padding("12px 18px 12px 18px")
              .Children(
                UI.Button(Index < Total - 1 ? t("Next") : t("Got it"))
                  .OnClick(onNextOrDone),
                UI.If(Total > 1, UI.TextBlock(t($"{Index + 1} of {Total}")).Small())
              )
          ), onXClick)
        );
        modal.Show();
        Hide = () => modal?.Hide();
        return true;
      }
    }

    #endregion

    /// <summary>
    /// Puts a borderless close button in a container div before the content. Escape is bound to it
    /// as a hotkey, so pressing Escape acts like clicking the X.
    /// </summary>
    public static Tessa.IComponent WrapInClosingX(Tessa.IComponent content, Action onXClick)
    {
      return Tessa.UI.Raw(
        Tessa.UI.Div(
          Tessa.UI._("wrapping-closing-x-container"),
            Tessa.UI.Button("")
              .SetIcon(UIcons.XmarkSmallLight)
              .NoMinSize()
              .NoBackground()
              .Class("closing-x")
              .WithHotKey("Escape")
              .NoPadding()
              .OnClick(() => onXClick())
        .Render(),
        content.Render()));
    }
  }
}
