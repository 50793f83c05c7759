/*
 * Builds the admin tokens page: a hub section whose body is a deferred, searchable list of token
 * summaries fed by an observable list. Refresh reloads the list from the Tokens API and replaces
 * its contents, which re-renders the deferred view; it runs once while the view is built and again
 * after a token is created or revoked. A button beside the search box opens a menu of four token
 * kinds, each routed into one shared modal that collects a purpose plus any kind-specific fields
 * through IFormDetails. A created token string is then shown in a read-only box with a copy
 * button.
 */
using Mosaik.API;
using Mosaik.FrontEnd;
using Mosaik.FrontEnd.Desktop;
using Mosaik.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using TNT;
using static H5.Core.dom;

namespace Mosaik.Settings
{
  public sealed class TokensView : IComponent
  {
    private readonly IComponent _content;

    /// <summary>
    /// The two hash routes go to the hub stack alongside the title; the section body comes from
    /// CreateView, which starts loading at once.
    /// </summary>
    public TokensView() =>
      _content = UI.HubStack(T.t("Tokens"), "#/admin/settings/tokens", "#/admin/settings/about").Section(CreateView());

    private IComponent CreateView()
    {
      // Every Clear and AddRange on this list makes UI.Defer rebuild the view through
      // CreateListOfResults.
      ObservableList<TokenSummary> observableItems = new();

      // Until the first result arrives, the loading text block is shown in place of the list.
      var renderedItemsPromise =
        UI.Defer(observableItems, CreateListOfResults, UI.TextBlock(T.t("Loading..."))).P(8);

      // Starts the first fetch while the view is being built; the list stays on the loading text
      // until it completes.
      Refresh();

      return renderedItemsPromise;

      // Rebuilds the whole list on each change: one searchable card per token, each wired to
      // Revoke, plus a button after the search box that opens the token-kind menu.
      async Task<IComponent> CreateListOfResults(IReadOnlyList<TokenSummary> items)
      {
        var renderedItems =
          items
            .Select(
              token => new SearchableTokenSummary(
                token,
                Revoke)
            )
            .ToArray();

        var list = UI.SearchableList(renderedItems);

        list.AfterSearchBox(
          UI
            .Button("")
            .Tooltip(T.t("New Token"))
            .SetIcon(UIcons.Plus)
            .LessPadding()
            .Primary()
            .PL(8)
            .OnClick((b, a) =>
            {
              var contextMenu = UI.ContextMenu();

              // Each entry passes its own text as the token kind shown in the modal title, and
              // Refresh as the callback so the new token appears in the list. Endpoints uses a
              // form with an extra path field; Interface Upload binds the current user's UID into
              // its creator.
              contextMenu.Items
                (
                  UI.ContextMenuItem(T.t("Library")).OnClick((item, __) => NewToken(item.Text, Tokens.CreateForLibrary, Refresh)),
                  UI.ContextMenuItem(T.t("Endpoints")).OnClick((item, __) => NewToken(item.Text, new CustomCodeEndpointForm(), Refresh)),
                  UI.ContextMenuItem(T.t("Zapier")).OnClick((item, __) => NewToken(item.Text, Tokens.CreateForZapier, Refresh)),
                  UI.ContextMenuItem(T.t("Interface Upload")).OnClick((item, __) => NewToken(item.Text, (string purpose) => Tokens.CreateForUploadUploadForUser(purpose, CurrentUser.UID), Refresh))
                )
                .ShowFor(b);
            }, true));

        return list;
      }

      // The list call is not awaited; Clear followed by AddRange replaces the contents wholesale,
      // so repeated refreshes never duplicate entries.
      void Refresh()
      {
        Tokens
          .List()
          .ContinueWith
          (
            t =>
            {
              observableItems.Clear();
              observableItems.AddRange(t.Result);
            }
          )
          .FireAndForget();
      }

      // Asks for confirmation first and calls the API only on a Positive answer. On success the
      // list is refreshed so the card shows as revoked; an exception thrown by the revoke call
      // shows an error toast instead.
      async Task Revoke((UID.UID128 UID, string Purpose) token)
      {
        var response = await UI.Dialog(UI.TextBlock(T.t($"Revoke token: {token.Purpose}")), UI.TextBlock(T.t("Are you sure?"))).YesNoAsync();

        if (response == Dialog.Response.Positive)
        {
          try
          {
            await Tokens.Revoke(token.UID);
            Refresh();
          }
          catch
          {
            UI.Toast().Error(T.t("Failed to revoke token"));
          }
        }
      }
    }

    /// <summary>
    /// Wraps a plain creator delegate in NonCustomisedForm, so the modal shows only the purpose
    /// field; a null creator makes that constructor throw ArgumentNullException.
    /// </summary>
    public static void NewToken(string tokenType, TokenCreator tokenCreator, Action onAdded) => NewToken(tokenType, new NonCustomisedForm(tokenCreator), onAdded);

    /// <summary>As above, for a caller that has no list to refresh once the token is added.</summary>
    public static void NewToken(string tokenType, TokenCreator tokenCreator) => NewToken(tokenType, tokenCreator, null);

    /// <summary>
    /// Shared modal for every token kind. The validator disables Create while the purpose box is
    /// empty, and the click handler checks IsValid again before doing anything.
    /// </summary>
    static void NewToken(string tokenType, IFormDetails formDetails, Action onAdded)
    {
      var modal = UI.Modal(T.t($"New {tokenType} Token")).Width(400.px()).LightDismiss().ShowCloseButton();

      var saveButton = UI.Button(T.t("Create")).SetIcon(UIcons.Plus).Primary();

      var validator = UI.Validator();
      validator.OnValidation(validity => saveButton.Disabled(validity == ValidationState.Invalid));

      var purposeTextBox =
        UI
          .TextBox("")
          .SetPlaceholder(T.t("Purpose (i.e. what is this token going to be used for)"))
          .Validation(Validation.NotEmpty, validator)
          .Focus();

      var controls = new System.Collections.Generic.List<IComponent>
      {
        UI
          .Label(T.t("Purpose"))
          .Inline()
          .AutoWidth()
          .SetContent(purposeTextBox),
      };

      // Kind-specific fields, such as the endpoint path, are appended below the purpose field.
      if (formDetails.AdditionalContent != null)
        controls.AddRange(formDetails.AdditionalContent);

      modal.Content
      (
        UI.Stack().WS().Children
          (
            controls
          )
          .S<Stack>()
      );

      modal.SetFooterCommands(saveButton.OnClick(() =>
      {
        if (!validator.IsValid)
          return;

        // The button spins with the Saving text while the form creates the token. On success the
        // entry modal closes, onAdded runs if one was given, and a second modal shows the token
        // with a copy button; on any exception the entry modal stays open and a toast reports the
        // failure.
        saveButton.SpinWhile(async () =>
        {
          try
          {
            var token = await formDetails.CreateIfEverythingValid(purposeTextBox.Text);

            modal.Hide();

            onAdded?.Invoke();

            UI
              .Modal(T.t("Token Created"))
              .Width(40.vw())
              .Content(
                UI.Stack().Children
                (
                  UI.HStack().Children
                  (
                    UI.Button("").Tooltip(T.t("Copy Token")).SetIcon(UIcons.Copy).OnClick
                    (
                      () =>
                        ElectronBridge.CopyToClipboard(token)
                    ),
                    UI.TextBox(token).ReadOnly().S<TextBox>()
                  ),
                  UI.TextBlock(T.t("Make sure to copy the token. You won't be able to see it again.")).Secondary().PB(16)
                )
              )
              .LightDismiss()
              .ShowCloseButton()
              .Show();
          }
          catch
          {
            UI.Toast().Error("Failed to create new token");
          }
        },
        "Saving");
      }));

      modal.Show();
    }

    public HTMLElement Render() => _content.Render();

    /// <summary>
    /// Keeps NewToken independent of token kinds: a form supplies its extra controls and turns the
    /// purpose, plus its own fields, into the created token string.
    /// </summary>
    private interface IFormDetails
    {
      ReadOnlyArray<IComponent> AdditionalContent { get; }
      Task<string> CreateIfEverythingValid(string purpose);
    }

    /// <summary>
    /// Receives the purpose text and resolves to the newly created token string shown to the user.
    /// </summary>
    public delegate Task<string> TokenCreator(string purpose);

    private sealed class NonCustomisedForm : IFormDetails
    {
      private readonly TokenCreator _tokenCreator;

      public NonCustomisedForm(TokenCreator tokenCreator) => _tokenCreator = tokenCreator ?? throw new ArgumentNullException(nameof(tokenCreator));
      public ReadOnlyArray<IComponent> AdditionalContent => Array.Empty<IComponent>();
      public Task<string> CreateIfEverythingValid(string purpose) => _tokenCreator(purpose);
    }

    /// <summary>
    /// Adds an endpoint path field whose text is read only when Create is clicked, so whatever is
    /// typed up to that moment is sent along with the purpose.
    /// </summary>
    private sealed class CustomCodeEndpointForm : IFormDetails
    {
      private readonly TextBox _endpointPathTextBox;

      public CustomCodeEndpointForm()
      {
        _endpointPathTextBox =
          UI
            .TextBox("")
            .SetPlaceholder(T.t("Full or partial path of the endpoints this token will allow (for example 'foo' will allow endpoints like '/api/cce/token/run/foo/bar'. Leave empty for all endpoints."));

        var controls = new IComponent[]
        {
          UI
            .Label(T.t("Endpoint path"))
            .Inline()
            .AutoWidth()
            .SetContent(_endpointPathTextBox),
        };

        AdditionalContent = controls;
      }

      public ReadOnlyArray<IComponent> AdditionalContent { get; }

      public Task<string> CreateIfEverythingValid(string purpose) =>
        Tokens.CreateForCodeEndpoint(purpose, _endpointPathTextBox.Text);
    }

    /// <summary>
    /// One card per token; search looks only at the purpose, case-insensitively and by substring.
    /// </summary>
    private sealed class SearchableTokenSummary : ISearchableItem
    {
      private readonly string _purpose;
      private readonly IComponent _rendered;

      public SearchableTokenSummary(TokenSummary token, Func<(UID.UID128 UID, string Purpose), Task> revoke)
      {
        if (token is null)
          throw new ArgumentNullException(nameof(token));

        _purpose = token.Purpose;

        // A token counts as valid only with a non-null expiry still in the future: an expiry one
        // hour ahead shows its humanized time and enables Revoke, while a past or missing one
        // shows REVOKED and disables the button.
        var isValid = token.ValidUntilUtc is not null && token.ValidUntilUtc > System.DateTime.UtcNow;

        var stack =
          UI
            .VStack()
            .WS()
            .PL(8)
            .Children(
              UI
                .HStack()
                .AlignItemsCenter()
                .WS()
                .Children(
                  // Purpose
                  UI
                    .TextBlock(token.Purpose)
                    .W(100.px())
                    .Grow()
                    .Ellipsis()
                    .SemiBold()
                    .Primary()
                    .PR(8),
                  UI
                    .Button("")
                    .Compact()
                    .Tooltip(T.t("Revoke"))
                    .SetIcon(UIcons.Trash, "var(--tss-danger-background-color)")
                    .Disabled(!isValid)
                    .OnClickSpinWhile(() => revoke((token.UID, token.Purpose)))
                ),
              // Will become invalid
              UI
                .Label(T.t("Will become invalid:"))
                .Inline()
                .SetContent(
                  UI
                    .TextBlock(isValid ? token.ValidUntilUtc.Value.Humanize() : T.t("REVOKED"))
                    .Ellipsis()
                    .Secondary()
                    .Tiny()
                )
                .Secondary()
                .Tiny(),
              UI
                .Label(T.t("Created By:"))
                .Inline()
                .SetContent(
                  UI
                    .TextBlock(token.CreatedBy)
                    .Ellipsis()
                    .Secondary()
                    .Tiny()
                )
                .Secondary()
                .Tiny()
            );

        _rendered = UI.Card(stack).Compact().NoAnimation();
      }

      /// <summary>
      /// Both sides are lowercased, so API matches a purpose containing api; an empty search term
      /// matches every token.
      /// </summary>
      public bool IsMatch(string searchTerm) => _purpose.ToLower().Contains(searchTerm.ToLower());

      public IComponent Render() => _rendered;
    }
  }
}
