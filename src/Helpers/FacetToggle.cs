/*
 * Renders one facet filter entry as a full-width button showing a check or cross icon, an optional
 * extra icon, a label, an optional count badge and an optional "Except" button. The checked state
 * starts from the initial value. Clicking the button, Check or Uncheck flips that state, swaps the
 * icon and passes the new state to the change callback. The label is a supplied component, plain
 * text, or is resolved asynchronously from a node UID.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using H5;
using H5.Core;
using Tesserae;
using UID;
using Mosaik.Components;
using Mosaik.FrontEnd.Components;

using static Mosaik.API.Aggregated;
using Mosaik.Helpers.JS;
using static Tesserae.UI;
using HTMLElement = H5.Core.dom.HTMLElement;
using MouseEvent = H5.Core.dom.MouseEvent;
using Mosaik.Schema;

namespace Mosaik.Helpers {
	public sealed class FacetToggle : IComponent {
		public FacetToggle(string text, int count, bool initialValue, Action<bool> onChange, Action<FacetToggle> onExcept) {
			_text = text;
			Count = count;
			_onChange = onChange;
			_onExcept = onExcept;
			InitialValue = initialValue;
			IsChecked = InitialValue;
		}
		
		public FacetToggle(IComponent label, int count, bool initialValue, Action<bool> onChange) : this(label, count, initialValue, onChange, null) { }

		public FacetToggle(IComponent label, int count, bool initialValue, Action<bool> onChange, Action<FacetToggle> onExcept) {
			_overrideText = label;
			Count = count;
			_onChange = onChange;
			_onExcept = onExcept;
			InitialValue = initialValue;
			IsChecked = InitialValue;
		}

		/// <summary>
		/// The UID's string form becomes the starting text, which is replaced once a label is
		/// resolved in RenderContent.
		/// </summary>
		public FacetToggle(UID128 uid, string nodeType, string labelField, int count, bool initialValue, bool invertedMode, Action<bool> onChange, Action<FacetToggle> onExcept) : this((string)uid, count, initialValue, onChange, onExcept) {
			_isUID = true;
			_nodeType = nodeType;
			_uid = uid;
			_labelField = labelField;
		}

		public FacetToggle WithIcon(string icon, string color) {
			_icon = icon;
			_iconColor = color;
			return this;
		}

		/// <summary>
		/// A null component leaves the current label unchanged.
		/// </summary>
		public FacetToggle ReplaceLabel(IComponent component) {
			if(component is not null)
				_overrideText = component;
			return this;
		}

		public int Count { get; internal set; }
		public bool InitialValue { get; private set; }
		public bool IsChecked { get; private set; }

		/// <summary>
		/// The callback fires only on a real change, so calling this when already unchecked does
		/// nothing. It expects Render to have run first, because _checkBoxIcon is created there.
		/// </summary>
		public void Uncheck() {
			if(IsChecked) {
				IsChecked = false;
				_checkBoxIcon.SetIcon(UIcons.SquareXmark);
				_onChange(IsChecked);
			}
		}
		public void Check() {
			if(!IsChecked) {
				IsChecked = true;
				_checkBoxIcon.SetIcon(UIcons.SquareCheck);
				_onChange(IsChecked);
			}
		}

		private readonly bool _isUID;
		private readonly string _nodeType;
		private readonly UID128 _uid;
		private readonly string _labelField;

		string _text;
		private readonly Action<bool> _onChange;
		private readonly Action<FacetToggle> _onExcept;
		private IComponent _overrideText;
		string _icon;
		string _iconColor;
		Button _button;
		Icon _checkBoxIcon;

		/// <summary>
		/// The button is built once. Later calls return the same element without rebuilding its
		/// content.
		/// </summary>
		public HTMLElement Render() {
			if(_button is not null)
				return _button.Render();

			_button = Tesserae.UI.Class(Button(""), "facets-button").WS()
				.TextLeft()
				.LessPadding();
			// Unlike Check and Uncheck, a click always toggles and always notifies.
			_button.OnClick(() => {
				IsChecked = !IsChecked;
				_checkBoxIcon.SetIcon(IsChecked ? UIcons.SquareCheck : UIcons.SquareXmark);
				_onChange(IsChecked);
			});
			_button.ReplaceContent(RenderContent());
			return _button.Render();
		}

		private IComponent RenderContent() {
			var s = HStack().AlignItemsCenter().WS();

			// The icon is kept in a field so later state changes can swap its glyph in place.
			_checkBoxIcon = Icon(IsChecked ? UIcons.SquareCheck : UIcons.SquareXmark).PR(8).H(22).NoShrink();
			s.Add(_checkBoxIcon);

			if(!string.IsNullOrEmpty(_icon))
				s.Add(Icon(FontAwesome.AppendStyle(_icon), _iconColor).W(20).NoShrink());

			// Label priority: an override component first, then UID resolution by node type, then
			// the plain text.
			if(_overrideText is not null)
				s.Add(_overrideText.W(10).Grow(1));
			else {
				if(_isUID) {
					if(_nodeType == "_Contact")
						s.Add(ContactsView.RenderContactSmall(new Schema.ContactData { UID = _uid }, _ => { }).W(10).Grow(1));
					else if(_nodeType == "_Organization")
						s.Add(ContactsView.RenderOrganizationSmall(_uid, _ => { }).W(10).Grow(1));
					else {
						// Shows "..." until an asynchronously resolved label arrives.
						var tb = TextBlock("...");

						var style = NodeRenderer.GetStyle(_nodeType);
						if(style is INodeCustomStyle incs) {
							// A cached custom label is used immediately. Otherwise the node is
							// fetched, labelled by the style, and the result is stored in both
							// label caches.
							if(API.Aggregated.TryGetCustomCachedLabel(_uid, out var label))
								_text = tb.Text = label;
							else {
								AsLabels.GetCachedNodeTask(_uid).ContinueWith(t => {
									_text = tb.Text = incs.GetLabel(t.Result);
									API.Aggregated.SetCachedCustomLabel(_uid, _text);
									API.Aggregated.SetCachedLabel(_uid, _text);
								});
							}
						} else {
							GetNodeLabel(
								_uid,
								_labelField,
								res => {
									_text = tb.Text = res;
								},
								true,
								false
							);
						}
						s.Add(tb.W(10).Grow(1).Ellipsis());
					}
				} else
					s.Add(TextBlock(_text).W(10).Grow(1).Ellipsis());
			}

			// A count of zero or less shows no badge.
			if(Count > 0)
				s.Add(Tesserae.UI.Class(Mosaik.UI.Badge(Count), "facet-badge").NoShrink());

			if(_onExcept is not null)
				s.Add(Tesserae.UI.Class(Button("Except").Tiny().LessPadding().NoMinSize(), "facet-except-button")
					.OnClick((b, e) => {
						// Stops the click so it does not also reach the enclosing facet button and
						// toggle it.
						Tesserae.UI.StopEvent(e);
						_onExcept(this);
					}, true));
			return s;
		}
	}
}
