/*
 * Holds what one sign-in option supplies: a factory for its button, a factory for its form, an
 * optional automatic sign-in action and an optional title.
 */
using System;
using Tesserae;
using static Tesserae.UI;

namespace Mosaik.Views {
    internal class LoginProvider {
		public Func<Button> Generator { get; }
		public Func<IComponent> RenderForm { get; }
		public Action AutoLogin { get; }
		public string Title { get; }
		/// <summary>
		/// Starts false, and only code in this assembly can change it.
		/// </summary>
		public bool Hidden { get; internal set; } = false;

		public LoginProvider(Func<Button> iconGenerator, Func<IComponent> renderForm, Action autoLogin, string title = null) {
			Generator = iconGenerator;
			RenderForm = renderForm;
			AutoLogin = autoLogin;
			Title = title;
		}

		/// <summary>
		/// A provider with a form and no automatic sign-in.
		/// </summary>
		public LoginProvider(Func<Button> iconGenerator, Func<IComponent> renderForm) : this(iconGenerator, renderForm, null) { }
	}
}
