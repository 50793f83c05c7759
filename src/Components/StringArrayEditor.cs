/*
 * Edits a list of strings in a form that is shown one value per row, with remove buttons and a
 * trailing input row for adding a value. The list is parsed once from a delimited string or an
 * array into wrapper objects and exposed again through Values or as a single string joined with
 * the delimiter. Configuration setters and each add rebuild all rows inside one wrapper element; a
 * remove detaches only its own row. Validation and OnChange only store their callbacks, so the
 * input row picks up a validator at the next rebuild, such as one triggered by SetPlaceholder,
 * Required, Disabled or an add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static H5.Core.dom;
using Tesserae;
using TNT;

namespace Mosaik.Components
{
    /// <summary>
    /// Represent values stored as a single <see langword="string"/> using a <see langword="char"/> to delimit
    /// the values. Ex: value = "port1,port2,port3"  where ',' is the delimiter.
    /// 
    /// This component renders list of values with a text box at the end where the user can add new values.
    /// Values can also be removed. By default, text boxes are shown, but if a list of valid values is passed
    /// a dropdown will be used instead.
    /// </summary>
    public sealed class StringArrayEditor : IComponent
    {
        // For a list of string, we may have repeated values. So we need this internal class here to use only
        // reference equality.
        private sealed class ReferenceEqualityString
        {
            /// <summary>
            /// Each value gets its own wrapper instance, so two equal strings still count as
            /// separate entries.
            /// </summary>
            public ReferenceEqualityString(string value) => Value = value;
            public string Value { get; }
        }

        /// <summary>
        /// Holds the current values in display order; rows are built from it and Value is computed
        /// from it.
        /// </summary>
        private readonly List<ReferenceEqualityString> _values;
        private readonly char _delimiter;
        private readonly ReadOnlyArray<string> _validValues;
        private readonly Raw _contentWrapper;

        /// <summary>
        /// Holds the text pending in the input row across rebuilds. A new text box starts with it,
        /// so typed text survives a placeholder or Required change.
        /// </summary>
        private string _newRowValue;
        private string _placeholderText;
        private Action<StringArrayEditor> _onChange;
        private Func<string, string> _validate;
        private Validator _validator;
        private bool _required;
        private bool _disabled;

        public StringArrayEditor(string initialValue, char delimiter, ReadOnlyArray<string> validValues = null)
        {
            // Only blank entries are dropped; values are not trimmed. For example "a,, b" split on
            // ',' keeps "a" and " b".
            _values = (initialValue ?? "")
                      .Split(delimiter)
                      .Where(value => !string.IsNullOrWhiteSpace(value))
                      .Select(value => new ReferenceEqualityString(value))
                      .ToList();

            _delimiter = delimiter;
            _validValues = validValues;
            _newRowValue = "";
            _placeholderText = "";
            _onChange = null;
            _validate = null;
            _validator = null;
            _required = false;
            _disabled = false;

            _contentWrapper = UI.Raw();
            RenderContentInWrapper(false);
        }

        public StringArrayEditor(string[] initialValues, ReadOnlyArray<string> validValues = null)
        {
            _values = initialValues
                      .Where(value => !string.IsNullOrWhiteSpace(value))
                      .Select(value => new ReferenceEqualityString(value))
                      .ToList();

            // The array form has no delimiter of its own, so Value joins with ';'. For example
            // ["x","y"] gives "x;y".
            _delimiter = ';';
            _validValues = validValues;
            _newRowValue = "";
            _placeholderText = "";
            _onChange = null;
            _validate = null;
            _validator = null;
            _required = false;
            _disabled = false;

            _contentWrapper = UI.Raw();
            RenderContentInWrapper(false);
        }

        public IEnumerable<string> Values => _values.Select(value => value.Value);
        /// <summary>
        /// Built fresh on each read; an empty list gives an empty string.
        /// </summary>
        public string Value => string.Join(_delimiter.ToString(), Values);

        public StringArrayEditor SetPlaceholder(string placeholderText)
        {
            _placeholderText = placeholderText;
            RenderContentInWrapper(false);
            return this;
        }

        public StringArrayEditor OnChange(Action<StringArrayEditor> onChange)
        {
            _onChange = onChange;
            return this;
        }

        public StringArrayEditor Validation(Func<string, string> validate, Validator validator = null)
        {
            _validate = validate;
            _validator = validator;
            return this;
        }

        public StringArrayEditor Required(bool required = true)
        {
            _required = required;
            RenderContentInWrapper(false);
            return this;
        }

        public StringArrayEditor Disabled(bool disabled = true)
        {
            _disabled = disabled;
            RenderContentInWrapper(false);
            return this;
        }

        public HTMLElement Render() => _contentWrapper.Render();

        /// <summary>
        /// Replaces the wrapper's whole content. focusOnInput is true only after an add, so the
        /// user can keep typing the next value.
        /// </summary>
        private void RenderContentInWrapper(bool focusOnInput)
        {
            var valuesRows = _values.Select(value => GetValueRow(value));
            // A disabled editor shows an empty element where the input row would be, so nothing
            // can be added.
            var allRows = valuesRows.Append(_disabled ? UI.Raw() : GetEmptyRow(focusOnInput));
            _contentWrapper.Content(UI.VStack()
                                      .Children(allRows.ToArray())
                                      .MaxHeight(300.px())
                                      .ScrollY()
                                      .S());
        }

        private IComponent GetValueRow(ReferenceEqualityString value)
        {
            UI.Var(UI.HStack(), out var row)
              .Children(UI.TextBlock(value.Value)
                          .WS()
                          .PT(4),
                        _disabled? (IComponent)UI.Raw() :
                        UI.Button("")
                          .SetIcon(UIcons.MinuscleCircle, "var(--tss-danger-background-color)", TextSize.Small)
                          .Tooltip($"Remove {value.Value} from this list".t())
                          .OnClick(() =>
                          {
                              // Remove matches by reference, so with two "a" entries only the
                              // clicked row's entry is removed.
                              _values.Remove(value);
                              // Only this row's element is detached instead of rebuilding, which
                              // leaves the input row and any typed text untouched.
                              row.Render().remove();
                              _onChange?.Invoke(this);
                          })
                          .NoMinSize()
                          .H(32.px()));
            return row;
        }

        private IComponent GetEmptyRow(bool focusOnInput)
        {
            var addButton = UI.Button("")
                              .SetIcon(UIcons.AddSymbol, "", TextSize.Small)
                              .Tooltip("Add".t())
                              .NoMinSize()
                              .H(32.px());

            if (_required) addButton.ML(10);

            // Declared before the branches so Add can read from whichever control, text box or
            // dropdown, is built below.
            Func<string> getText = null;

            void OnInput()
            {
                // The add button is faded while the pending text is blank and shown once it has
                // content.
                if (string.IsNullOrWhiteSpace(_newRowValue)) addButton.Fade();
                else addButton.Show();
            }

            void Add()
            {
                var val = getText();
                if (string.IsNullOrWhiteSpace(val)) return;
                // A non-empty message from the validation callback means the value is rejected and
                // the input is kept as is.
                if (_validate is object && !string.IsNullOrEmpty(_validate(val))) return;
                // The pending text is cleared before the rebuild, so the new input row starts
                // empty.
                _newRowValue = "";
                _values.Add(new ReferenceEqualityString(val));
                RenderContentInWrapper(true);
                _onChange?.Invoke(this);
            }

            IComponent textInput;
            if (_validValues is null)
            {
                var textBox = UI.TextBox(_newRowValue)
                                .WS();

                textInput = textBox;
                getText = () => textBox.Text;
                textBox.SetPlaceholder(_placeholderText)
                       .OnKeyPress((a, e) =>
                        {
                            // Only the text box adds on Enter; the dropdown adds through the
                            // button alone.
                            if (e.key == "Enter") Add();
                        })
                       .OnInput((a, _) =>
                        {
                            _newRowValue = textBox.Text;
                            OnInput();
                        });

                if (_validate is object) textBox.Validation(a => _validate(textBox.Text), _validator);

                textBox.IsRequired = _required;
                if (focusOnInput) textBox.Focus();
            }
            else
            {
                // Valid values become the dropdown's items, so the user can only add one of the
                // listed values.
                var dropdown = UI.Dropdown()
                                  .Placeholder(_placeholderText)
                                  .Items(_validValues.Select(value => UI.DropdownItem(value, "")).ToArray())
                                  .WS();

                textInput = dropdown;
                getText = () => dropdown.SelectedText;

                dropdown.OnInput((a, _) =>
                         {
                             _newRowValue = dropdown.SelectedText;
                             OnInput();
                         });

                if (_validate is object) dropdown.Validation(a => _validate(dropdown.SelectedText), _validator);
                dropdown.IsRequired = _required;
            }

            addButton.OnClick(() => Add());
            // Sets the add button's initial faded or shown state from any text carried over from
            // before the rebuild.
            OnInput();

            return UI.HStack()
                     .Children(textInput,
                               addButton);
        }
    }
}
