/*
 * Builds the screen for linking a workspace and the desktop app, with different content depending
 * on whether the code runs inside Electron. Inside Electron, the "step" parameter chooses between
 * two views. One shows three cards: connect by address, create a cloud workspace, or read
 * deployment info. The other asks for a workspace token. Outside Electron, it offers to hand a
 * refresh token to the desktop app, by launching a custom URL scheme or by copying the token to
 * the clipboard. Every branch fills one horizontal stack, `content`, and the constructor wraps it
 * in a hub layout that `Render` returns.
 */
using Mosaik.FrontEnd.Core;
using Mosaik.FrontEnd.Desktop;
using System;
using System.Threading.Tasks;
using Tesserae;
using TNT;

namespace Mosaik.Components
{
    using UI = Tesserae.UI;

    /// <summary>
    /// Builds its whole component tree once, in the constructor, so every field is set before
    /// `Render` can be called.
    /// </summary>
    public class ConnectToWorkspaceView : IComponent
    {
        /// <summary>
        /// Holds the hub stack built at the end of the constructor; `Render` only delegates to it.
        /// </summary>
        private readonly IComponent _container;

        /// <summary>
        /// `state` may be null; the null check on the next line then makes the Electron path fall
        /// back to the three-card choice view.
        /// </summary>
        public ConnectToWorkspaceView(Parameters state)
        {
            // True only when `state` is non-null, holds a "step" value, and that value equals
            // "token" exactly. A null state, a missing key or any other value such as "Token"
            // gives false.
            var showTokenField = state != null && state.TryGetValue("step", out string step) && step == "token";

            // Each branch below adds its children to this stack. The non-Electron branch also
            // reassigns it from the value that `Children` returns.
            var content = UI.HStack()
                .AlignItemsCenter();

            // Left unassigned here; each side of the Electron check sets it, so it is always set
            // before the hub stack is built at the end.
            string title;

            // The Electron check chooses between the desktop-side flows (connect, create, deploy,
            // token entry) and the browser-side flow that passes a token to the desktop app.
            if (ElectronBridge.IsRunningOnElectron())
            {
                // Title shared by both Electron sub-views; only the body differs between the card
                // choice and token entry.
                title = T.t("Connect to a Workspace");

                // Without the token step, the view shows three cards of width 256, separated by
                // growing empty spacers, under a welcome text.
                if (!showTokenField)
                {
                    content.Children(
                        UI.VStack()
                        .S()
                        .AlignItemsCenter()
                        .Children(
                            UI.Empty().Grow(1),
                            UI.TextBlock(T.t("Welcome to Workspaces!")).Large().SemiBold().PB(16),
                            UI.TextBlock(T.t("Shared places you can search even more, customize to your team's needs and collaborate on the cloud or on-prem."))
                                .Secondary(),
                            UI.Empty().Grow(1),
                            UI.HStack().AlignItemsCenter().PL(16).PR(16).WS().Children(
                                UI.Card(
                                    UI.VStack()
                                    .S()
                                    .AlignItemsCenter()
                                    .Children(
                                        UI.Image("./assets/img/illustrations/workspaces-connect.svg")
                                            .WS()
                                            .H(128)
                                            .Contain()
                                            .Class("connect-workspace-card-img"),
                                        UI.TextBlock(T.t("I'm already in a workspace"))
                                            .SemiBold()
                                            .Secondary()
                                            .PT(16)
                                            .PB(16)
                                            .WS()
                                            .TextCenter(),
                                        UI.TextBlock(T.t("Connect to an existing workspace and search directly from the app."))
                                            .Secondary()
                                            .PB(32)
                                            .WS()
                                            .TextCenter()
                                            .Tiny(),
                                        UI.Button(T.t("Connect")).Primary()
                                            .PB(16)
                                            .OnClick(() =>
                                            {
                                                // Created inside the click handler, so each click on
                                                // "Connect" builds a new text box and button pair
                                                // that are used only by that click's card.
                                                var txtUrl = UI.TextBox("")
                                                    .SetPlaceholder(T.t("Example: https://my-workspace.curiosity.ai"))
                                                    .Medium()
                                                    .UnlockHeight()
                                                    .H(60);


                                                // The handler starts the connect flow and then waits
                                                // five seconds. The awaited delay keeps the async
                                                // handler from finishing the moment
                                                // `OpenConnectWorkspace` returns.
                                                var btnAccept = UI.Button(T.t("Continue")).Primary()
                                                    .SetIcon(UIcons.AngleRight, "", TextSize.Small, UIconsWeight.Regular, true)
                                                    .OnClickSpinWhile(async () =>
                                                    {
                                                        // Spaces and slashes are stripped from both ends of
                                                        // the entered address. A typed value with a trailing
                                                        // "/" and a leading space reaches
                                                        // `OpenConnectWorkspace` without either. Slashes
                                                        // inside the address, such as those after the
                                                        // scheme, are left as they are.
                                                        Workspaces.Workspace.OpenConnectWorkspace(txtUrl.Text.Trim(' ', '/'));

                                                        await Task.Delay(5000);
                                                    });


                                                // The address-entry card is handed to the same
                                                // `content` stack that holds the three choice cards.
                                                // It uses the same 600 by 400 layout as the token
                                                // view further down.
                                                content.Children(
                                                    Mosaik.UI.ZeroPaddingCenteredCardWithBackground(UI.HStack().AlignItemsCenter().W(600).H(400).Children(
                                                        UI.VStack()
                                                        .W(10)
                                                        .HS()
                                                        .P(16)
                                                        .Grow(1)
                                                        .Children(
                                                            UI.Empty().Grow(1),
                                                            UI.TextBlock(T.t("Enter your workspace address:")).Secondary().PB(4),
                                                            txtUrl.WS(),
                                                            UI.Empty().Grow(1),
                                                            btnAccept
                                                        ),
                                                        UI.Image("./assets/img/icons/workspaces.svg").W(96).H(96).Contain()
                                                            .ML(32).MR(32)
                                                    ), 32).S());
                                            })
                                    ))
                                    .Class("workspace-card")
                                    .NoPadding().W(256).NoShrink(),
                                UI.Empty().Grow(1),
                                UI.Card(
                                    UI.VStack()
                                    .S()
                                    .AlignItemsCenter()
                                    .Children(
                                        UI.Image("./assets/img/illustrations/workspaces-cloud.svg")
                                            .WS()
                                            .H(128)
                                            .Contain()
                                            .Class("connect-workspace-card-img"),
                                        UI.TextBlock(T.t("Get a cloud workspace"))
                                            .SemiBold()
                                            .Secondary()
                                            .PT(16)
                                            .PB(16)
                                            .WS()
                                            .TextCenter(),
                                        UI.TextBlock(T.t("Get your private cloud-hosted workspace with just a few clicks."))
                                            .Secondary()
                                            .PB(32)
                                            .WS()
                                            .TextCenter()
                                            .Tiny(),
                                        UI.Button(T.t("Create a workspace")).Primary()
                                            .PB(16)
                                            .OnClickSpinWhile(async () =>
                                            {
                                                // Awaited inside `OnClickSpinWhile`, so the
                                                // handler's task lasts as long as the dashboard call
                                                // takes.
                                                await API.Desktop.OpenDashboard("#/workspaces");
                                            })
                                    ))
                                    .Class("workspace-card")
                                    .NoPadding().W(256).NoShrink(),
                                UI.Empty().Grow(1),
                                UI.Card(
                                    UI.VStack()
                                    .S()
                                    .AlignItemsCenter()
                                    .Children(
                                        UI.Image("./assets/img/illustrations/workspaces-deploy.svg")
                                            .WS()
                                            .H(128)
                                            .Contain()
                                            .Class("connect-workspace-card-img"),
                                        UI.TextBlock(T.t("Deploy a workspace"))
                                            .SemiBold()
                                            .Secondary()
                                            .PT(16)
                                            .PB(16)
                                            .WS()
                                            .TextCenter(),
                                        UI.TextBlock(T.t("Host your own workspace wherever you want."))
                                            .Secondary()
                                            .PB(32)
                                            .WS()
                                            .TextCenter()
                                            .Tiny(),
                                        UI.Button(T.t("More Info")).Primary()
                                            .PB(16)
                                            .OnClick(() => { ElectronBridge.OpenNewWindow("https://docs.workspace-vendor.example/getting-started/overview", true); })
                                    ))
                                    .Class("workspace-card")
                                    .NoPadding().W(256).NoShrink()
                            ),
                            UI.Empty().Grow(2)
                        ));
                }
                else
                {
                    // Token entry for the "token" step. This box and the button below are passed
                    // to the layout through `Fade()`, and the timer further down calls `Show()` on
                    // both.
                    var txtToken = UI.TextBox("")
                        .SetPlaceholder(T.t("Enter your workspace token here"))
                        .Medium()
                        .UnlockHeight()
                        .H(60);

                    // Only this handler calls the connect API; it is reached when the user presses
                    // "Continue".
                    var btnAccept = UI.Button(T.t("Continue")).Primary()
                        .SetIcon(UIcons.AngleRight, "", TextSize.Small, UIconsWeight.Regular, true)
                        .OnClickSpinWhile(async () =>
                        {
                            // An empty or whitespace-only token never reaches the API; the user
                            // gets the information toast in the else branch instead.
                            if (!string.IsNullOrWhiteSpace(txtToken.Text))
                            {
                                // The raw text box value is sent untrimmed, unlike the address in
                                // the connect card, which is trimmed of spaces and slashes.
                                var response = await API.Desktop.ConnectToWorkspace(txtToken.Text);

                                // On success the workspace ID from the response drives the switch.
                                // On failure the server's error message is shown and the view
                                // stays as it is, so the user can edit the token and retry.
                                if (response.Success)
                                {
                                    UI.Toast().Success(T.t("Connected, switching to your new workspace..."));
                                    // Called after the success toast is raised, so the toast
                                    // appears before the workspace switch starts.
                                    Workspaces.Workspace.SwitchTo(response.WorkspaceID);
                                }
                                else
                                {
                                    // Kept as a `FormattableString` rather than a plain string, so
                                    // the error message travels as a separate argument to `T.t`
                                    // instead of being joined into the text first.
                                    FormattableString errorText = $"Sorry, there was an error: {response.ErrorMessage}";
                                    UI.Toast().Error(T.t(errorText));
                                }
                            }
                            else
                                UI.Toast().Information(T.t("Please enter your workspace token first."));
                        });

                    // Starts with a 120 top padding that, together with the growing spacers, keeps
                    // this message low in the card. The timer below swaps the text and drops the
                    // padding.
                    var continueMsg = UI.TextBlock(T.t("You can continue on your browser now..."))
                        .PT(120)
                        .PB(16)
                        .TextLeft();

                    // After 15000 ms (15 seconds) the message changes to a manual-entry hint, its
                    // top padding goes from 120 to 0, and the token box and button are shown. The
                    // timer runs once per constructor call and nothing here cancels it.
                    H5.Core.dom.window.setTimeout(_ =>
                    {
                        continueMsg.Text = T.t("You can also manually enter your workspace token:");
                        continueMsg.PT(0);
                        txtToken.Show();
                        btnAccept.Show();
                    }, 15000);

                    // The card is 600 wide and 400 high. The left stack grows to fill the space
                    // not taken by the 96-pixel icon and its 32-pixel side margins.
                    content.Children(
                        Mosaik.UI.ZeroPaddingCenteredCardWithBackground(UI.HStack().AlignItemsCenter()
                            .W(600)
                            .H(400)
                            .Children(
                                UI.VStack()
                                .W(10)
                                .HS()
                                .P(16)
                                .Grow(1)
                                .Children(
                                    UI.Empty().Grow(1),
                                    continueMsg,
                                    txtToken.Fade(),
                                    UI.Empty().Grow(1),
                                    btnAccept.Fade()
                                ),
                                UI.Image("./assets/img/icons/workspaces.svg").W(96).H(96).Contain().ML(32).MR(32)
                            ), 32).S());
                }
            }
            else
            {
                // Outside Electron, the page runs against a workspace server (`App.ServerURL`) and
                // hands a token to the desktop app instead of asking for one.
                title = T.t("Connect Workspace to App");

                // Starts empty; only the "Open" handler writes to it, first with a launch notice
                // and five seconds later with a fallback hint.
                var statusMsg = UI.TextBlock("")
                       .Secondary();

                // Each click fetches a fresh refresh token for the current server URL rather than
                // reusing the one from "Open". The fetched token is copied with a "Copied token"
                // label.
                var btnCopy = UI.Button(T.t("Copy token"))
                     .SetIcon(UIcons.Copy)
                     .OnClickSpinWhile(async () =>
                     {
                         var token = await API.User.GetDesktopRefreshToken(App.ServerURL);
                         Clipboard.Copy(token, true, T.t("Copied token"));
                     });

                // The handler sets a status message, fetches a refresh token, and sends the
                // browser to a custom-scheme URL with the token appended as its last path part.
                var btnOpen = UI.Button(T.t("Open Curiosity")).Primary()
                    .SetIcon(UIcons.Login)
                    .OnClickSpinWhile(async () =>
                  {
                      statusMsg.Text = T.t("Launching your Curiosity app...");

                      // The token is fetched before navigation, so a failing fetch leaves the
                      // status at "Launching…" and the location unchanged.
                      var refreshToken = await API.User.GetDesktopRefreshToken(App.ServerURL);
                      // Setting `location.href` hands the custom-scheme URL, token included, to
                      // the browser. The page's code keeps running, which is why the delay and the
                      // fallback message below still take effect.
                      H5.Core.dom.window.location.href = "curiosity://workspaces-connect/" + refreshToken;

                      // After five seconds the status changes to a hint pointing at the copy
                      // button, whether or not the app opened.
                      await Task.Delay(5000);
                      statusMsg.Text = T.t("Not working? You can also copy the token and paste in the app manually.");
                  });


                // Both buttons and the status text share a width of 300. The empty growing spacers
                // above and below centre them vertically beside the icon.
                content = content.Children(
                    UI.VStack()
                    .HS()
                     .W(10)
                     .P(16)
                     .Grow(1)
                     .Children(
                         UI.Empty().Grow(1),
                         UI.TextBlock(T.t("Click 'Open Curiosity' to connect this workspace to your desktop app."))
                             .W(300)
                             .TextCenter()
                             .PB(16),
                         btnOpen.W(300).H(60),
                         btnCopy.W(300).H(60),
                         statusMsg
                            .W(300)
                            .TextCenter().PT(16),

                     UI.Empty().Grow(1)
                     ),
                     UI.Image("./assets/img/icons/workspaces.svg").W(96).H(96).Contain()
                        .ML(32).MR(32)
                    );

            }


            // Both branches meet here: the chosen title and the filled `content` stack go into one
            // hub layout, added as a single section with the given padding.
            _container = Mosaik.UI.HubStack(title, "#/workspaces/connect-app", "#/", null, null)
                .Section(content.S(), true, false, "2px 0px 0px 16px");
        }

        /// <summary>
        /// Delegates to the hub stack built in the constructor; nothing is rebuilt on each render.
        /// </summary>
        public H5.Core.dom.HTMLElement Render() => _container.Render();
    }
}
