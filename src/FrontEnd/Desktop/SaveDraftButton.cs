/*
 * Shows a save-status button whose content follows a draft-save state held in an observable.
 * Callers drive it through StartSaving, SuccessfulSave and Failed. Each of these stores the
 * message, sets the state and clears any pending timer, and the last two schedule a timer that
 * falls back to Saved or New. The constructor wraps a button in UI.Defer over that observable, so
 * each state change rebuilds the button through RenderState. A click passes the state the button
 * was rendered with to the OnClick handler.
 */
using System;
using Tesserae;
using TNT;
using static H5.Core.dom;
using static TNT.T;

namespace Mosaik.FrontEnd.Desktop
{
	public class SaveDraftButton : IComponent
	{
		IComponent _content;
		Action<SaveDraftButtonState> _onClick;

		public SaveDraftButton()
		{
			// _state is already set here, although it is declared further down, because field
			// initializers run before the constructor body.
			_content =
				UI.Defer(
					_state,
					async currentState =>
						await
							UI.Button("")
							.ReplaceContent(RenderState(currentState))
							.OnClick(() => _onClick?.Invoke(currentState))
							.AsTask());
		}

		public SaveDraftButton OnClick(Action<SaveDraftButtonState> onClick)
		{
			_onClick = onClick;
			return this;
		}

		string _errorMessage = null;
		IComponent RenderState(SaveDraftButtonState state)
		{
			switch(state)
			{
				case SaveDraftButtonState.New:
				case SaveDraftButtonState.Saved:
					return
						UI.HStack()
						.Children(
							DefaultIcon()
						);

				case SaveDraftButtonState.JustSaved:
					return
						UI.HStack()
						.Children(
							UI.TextBlock(t("Saved...")),
							UI.Icon(UIcons.Check, color: "var(--tss-success-background-color)", size: TextSize.Small)
							.PL(8)
						);

				case SaveDraftButtonState.Saving:
					return
						UI.HStack()
						.Children(
							UI.TextBlock(t("Saving...")),
							UI.Icon(UIcons.Spinner, color: "var(--tss-primary-background-color)", size: TextSize.Small)
							.PL(8)
						);

				case SaveDraftButtonState.Error:
					var errorIcon =
						UI.HStack()
						.Children(
							UI.TextBlock(t("Failed to save draft...")),
							UI.Icon(UIcons.Warning, color: "var(--tss-danger-background-color)", size: TextSize.Small)
							.PL(8)
						);

					// The tooltip is added only for a non-blank message. Failed stores the message
					// before changing the state, so this render can read it.
					if(!string.IsNullOrWhiteSpace(_errorMessage))
						errorIcon.Tooltip(_errorMessage);

					return errorIcon;

				default:
					return
						UI.HStack()
						.Children(
							DefaultIcon()
						);
			}
		}

		static Icon DefaultIcon() =>
			UI.Icon(UIcons.Check, color: "var(--tss-default-foreground-color)", size: TextSize.Small)
			.Tooltip(t("Draft saved"));


		public void StartSaving()
		{
			_errorMessage = null;
			_state.Value = SaveDraftButtonState.Saving;
			// Cancelling the pending timer stops an earlier success or failure from later
			// overwriting the Saving state.
			window.clearTimeout(_debounce);
		}

		public void SuccessfulSave()
		{
			_errorMessage = null;
			_state.Value = SaveDraftButtonState.JustSaved;
			window.clearTimeout(_debounce);
			_debounce = window.setTimeout(args =>
			{
				_errorMessage = null;
				_state.Value = SaveDraftButtonState.Saved;
			}, 5000);
		}

		public void Failed(string message)
		{
			_errorMessage = message;
			_state.Value = SaveDraftButtonState.Error;
			window.clearTimeout(_debounce);
			// The reset to New waits 10000 ms when the message is blank and 200000 ms otherwise.
			_debounce = window.setTimeout(args =>
			{
				_errorMessage = null;
				_state.Value = SaveDraftButtonState.New;
			}, string.IsNullOrWhiteSpace(_errorMessage) ? 10000 : 200000);
		}

		double _debounce = 0;
		SettableObservable<SaveDraftButtonState> _state = new SettableObservable<SaveDraftButtonState>(SaveDraftButtonState.New);
		public enum SaveDraftButtonState
		{
			New,
			Saved,
			JustSaved,
			Saving,
			Error
		}

		public HTMLElement Render()
		{
			return _content.Render();
		}
	}
}
