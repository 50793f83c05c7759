/*
 * Builds one row of an email invite list: a text box, with an optional delete button, held in a
 * shared ObservableList capped at limit. The rows grow the list themselves. Pasting several lines
 * spreads them over empty rows and new rows. Focusing or leaving a filled last row appends a blank
 * one. Enter and Tab move to the next row, append a row, or wrap to the first. Each paste and key
 * press calls onUserChanged so the owner can react. IsValid checks the trimmed email against a
 * regex.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Tesserae;
using TNT;
using static Tesserae.UI;

namespace Mosaik.Components
{
    class NewUserInfo
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
    }

    class UserToInvite : IComponent
    {
        private static Regex RE_Email = new Regex(@"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
        private TextBox _email;
        private Button _delete;
        private IComponent _content;

        public string Email
        {
            // Trimmed on both get and set, so surrounding spaces never reach IsValid or IsEmpty.
            get => _email.Text.Trim();
            set => _email.Text = value.Trim();
        }
        public bool IsValid => !string.IsNullOrWhiteSpace(Email) && RE_Email.IsMatch(Email);
        public bool IsEmpty => string.IsNullOrWhiteSpace(Email);

        public UserToInvite(ObservableList<UserToInvite> usersToAdd, int limit, System.Action onUserChanged, bool showDelete = true)
        {
            _email = TextBox().WS().SetPlaceholder(T.t("Email"));
            // The row removes itself from the shared list, and the owner sees the change through
            // the ObservableList.
            _delete = Button().LessPadding().SetIcon(UIcons.Remove, "var(--tss-danger-background-color)").OnClick(() => usersToAdd.Remove(this)).SkipTab();
            if (showDelete)
            {
                _content = Grid(1.fr(), 32.px()).WS().Children(_email, _delete).PR(16);
            }
            else
            {
                _content = _email.PR(16).WS();
            }
            _email.OnPasted((tb, e) =>
            {
                var txt = e.clipboardData.getData("text");
                if (!string.IsNullOrEmpty(txt))
                {
                    var lines = txt.Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (lines.Length > 1)
                    {
                        StopEvent(e);
                        // The browser paste is stopped, and only the first line is inserted into
                        // this box.
                        H5.Core.dom.document.execCommand("insertText", false, lines[0]);
                        var index = 1;
                        // The remaining lines go first into rows after this one that are empty,
                        // excluding the last row. Once past those, row 0 is tried if it is empty.
                        // Otherwise a new row is appended while Count is below limit. Any lines
                        // left when the limit is hit are dropped.
                        var newIndex = usersToAdd.IndexOf(this) + 1;
                        while (index < lines.Length)
                        {
                            if (newIndex < usersToAdd.Count - 1)
                            {
                                if (string.IsNullOrWhiteSpace(usersToAdd[newIndex].Email))
                                {
                                    usersToAdd[newIndex].Email = lines[index];
                                    index++;
                                    newIndex++;
                                    continue;
                                }
                            }
                            else if (string.IsNullOrWhiteSpace(usersToAdd[0].Email))
                            {
                                usersToAdd[0].Email = lines[index];
                                index++;
                                newIndex++;
                                continue;
                            }
                            if (usersToAdd.Count < limit)
                            {
                                usersToAdd.Add(new UserToInvite(usersToAdd, limit, onUserChanged)
                                {
                                    Email = lines[index]
                                });
                                index++;
                                newIndex++;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
                // Runs after every paste, single-line pastes included.
                onUserChanged?.Invoke();
            });
            _email.OnFocus((tb, e) =>
            {
                // A filled last row gains a blank row after it when focused, so there is always an
                // empty box while under the limit.
                if (!IsEmpty &&
                    this == usersToAdd.Value.Last() &&
                    usersToAdd.Count < limit)
                {
                    usersToAdd.Add(new UserToInvite(usersToAdd, limit, onUserChanged));
                    // delay so focus doesn't bubble
                    H5.Core.dom.window.setTimeout(_ => _email.Focus(), 1);
                }
            });
            _email.OnBlur((tb, e) =>
            {
                if (!IsEmpty &&
                    this == usersToAdd.Value.Last() &&
                    usersToAdd.Count < limit)
                {
                    usersToAdd.Add(new UserToInvite(usersToAdd, limit, onUserChanged));
                    // delay so focus doesn't bubble; only refocus when focus went nowhere else
                    H5.Core.dom.window.setTimeout(_ =>
                    {
                        // activeElement is read after the timeout, so it reflects where the blur
                        // actually moved focus.
                        var active = H5.Core.dom.document.activeElement;
                        if (active == null || active == H5.Core.dom.document.body)
                        {
                            _email.Focus();
                        }
                    }, 1);
                }
            });
            _email.OnKeyDown((tb, ke) =>
            {
                // StopEvent cancels the browser's own Tab or Enter handling, so focus moves only
                // through the list order below.
                if (!ke.shiftKey && (ke.key == "Enter" || ke.key == "Tab"))
                {
                    StopEvent(ke);
                    var thisIndex = usersToAdd.IndexOf(this);
                    if (thisIndex < usersToAdd.Count - 1)
                    {
                        // go to the next one
                        usersToAdd[thisIndex + 1].Focus();
                    }
                    else if (usersToAdd.Count < limit)
                    {
                        // add a new one
                        usersToAdd.Add(new UserToInvite(usersToAdd, limit, onUserChanged).Focus());
                    }
                    else
                    {
                        // go to first one
                        usersToAdd[0].Focus();
                    }
                }
                else if (ke.shiftKey && ke.key == "Tab")
                {
                    StopEvent(ke);
                    // Shift+Tab on the first row wraps to the last row.
                    var thisIndex = usersToAdd.IndexOf(this);
                    if (thisIndex > 0)
                    {
                        // go to prev one
                        usersToAdd[thisIndex - 1].Focus();
                    }
                    else
                    {
                        // go to last one
                        usersToAdd.Last().Focus();
                    }
                }
                // Runs on every key down, not only on navigation keys.
                onUserChanged?.Invoke();
            });
        }
        public H5.Core.dom.HTMLElement Render() => _content.Render();
        /// <summary>
        /// Returns this so a new row can be focused and added in one expression, as the Enter
        /// handler does.
        /// </summary>
        internal UserToInvite Focus()
        {
            _email.Focus();
            return this;
        }
    }
}
