/*
 * Static helpers behind a user profile settings screen: saving language, names and email, setting
 * an emoji or image as the user photo, and building modals for two-factor setup, password change
 * and account deletion. Each name or email saver takes a full UserData snapshot from CurrentUser
 * via GetCurrent, overwrites one field and sends it to the server. Only after the server accepts
 * it does the saver update CurrentUser, notify the sidebar and renew the login token. Failures in
 * these savers are logged to the browser console and shown as a toast, not rethrown. The
 * two-factor editor is a deferred component that reloads itself by calling Refresh after a device
 * is added or removed.
 */
using Mosaik.API;
using Mosaik.Components;
using static Mosaik.Helpers.REQ;
using Mosaik.Schema;
using Mosaik.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Tesserae;
using UID;
using static TNT.T;

namespace Mosaik.Settings
{
    public static class ProfileViewHelper
    {
        /// <summary>
        /// Does nothing when no language was picked or it equals the current one. The page reload
        /// is scheduled only after the server call succeeds, so a failure leaves the page as it is.
        /// </summary>
        public static async Task SaveLanguage(Optional<Language> language, Language current)
        {
            if (language.HasValue && (current != language.Value))
            {
                try
                {
                    await User.SetPreferedLanguage(language.Value);
                    UI.Toast().Success(t("Language changed, the web page will refresh to reflect the changes"));

                    // The 2000 ms delay leaves the success toast visible before the reload
                    // replaces the page.
                    H5.Core.dom.window.setTimeout(
                        _ => H5.Core.dom.window.location.reload(),
                        2000
                    );
                }
                catch (Exception e)
                {
                    H5.Core.dom.console.log(e);
                    UI.Toast().Error(t("Failed to update language"));
                }
            }
        }

        /// <summary>
        /// The save methods send this whole object, so every field not being edited is resent with
        /// the value held in CurrentUser. Roles are sent as their string names.
        /// </summary>
        public static UserData GetCurrent()
        {
            return new UserData
            {
                FirstName = CurrentUser.FirstName,
                LastName = CurrentUser.LastName,
                Roles = CurrentUser.Roles.Select(r => r.ToString()).ToArray(),
                Email = CurrentUser.Email,
                UserName = CurrentUser.UserName
            };
        }

        /// <summary>
        /// CurrentUser is changed only after UpdateUser returns, so if the call throws, the local
        /// copy keeps the old name and the sidebar and token are left alone.
        /// </summary>
        public static async Task SaveFirstName(string value)
        {                       
            var updateUser = GetCurrent();
            updateUser.FirstName = value;
            try
            {
                await User.UpdateUser(CurrentUser.UID, updateUser);
                CurrentUser.FirstName = value;
                App.Sidebar.UserDataChanged();
                LoginView.RenewToken();
            }
            catch (Exception e)
            {
                H5.Core.dom.console.log(e);
                UI.Toast().Error(t("Failed to update user data"));
            }
        }

        /// <summary>
        /// Same flow as SaveFirstName, applied to the last name.
        /// </summary>
        public static async Task SaveLastName(string value)
        {
            var updateUser = GetCurrent();
            updateUser.LastName = value;
            try
            {
                await User.UpdateUser(CurrentUser.UID, updateUser);
                CurrentUser.LastName = value;
                App.Sidebar.UserDataChanged();
                LoginView.RenewToken();
            }
            catch (Exception e)
            {
                H5.Core.dom.console.log(e);
                UI.Toast().Error(t("Failed to update user data"));
            }
        }

        /// <summary>
        /// Same flow as SaveFirstName, applied to the email.
        /// </summary>
        public static async Task SaveEmail(string value)
        {
            var updateUser = GetCurrent();
            updateUser.Email = value;
            try
            {
                await User.UpdateUser(CurrentUser.UID, updateUser);
                CurrentUser.Email = value;
                App.Sidebar.UserDataChanged();
                LoginView.RenewToken();
            }
            catch (Exception e)
            {
                H5.Core.dom.console.log(e);
                UI.Toast().Error(t("Failed to update user data"));
            }
        }

        public static IComponent TwoFactorAuthEditor(UID128 uid)
        {
            // Declared before it is assigned so the lambdas below can capture it and call Refresh.
            // Refresh reruns the whole loader and fetches the device list again.
            IDefer defer = null;
            defer = UI.Defer(async () =>
            {
                var list = await UserManagement.GetTwoFactorAuthentication(uid);
                var stack = UI.VStack().WS();

                // The button opens a new setup wizard each time it is clicked. The wizard's state
                // lives in local variables, so every open starts at step 0.
                var child = UI.Button(t("Configure")).SetIcon(Icon.CogOld).Primary().OnClick(() => AddTwoFactorAuthentication());
                void AddTwoFactorAuthentication()
                {
                    // Three-step wizard driven by the step observable. Step 0 asks for a device
                    // name, step 1 shows the QR code and recovery key, and step 2 asks for the
                    // OTP. The Continue button advances the step, and the Defer bound to step
                    // redraws the content whenever the step changes.
                    var md = UI.Modal(t("Configure new two-factor authentication"))
                        .Dark().NoLightDismiss();
                    var validator = new Validator();
                    var step = new SettableObservable<int>(0);
                    var name = "";
                    var textArea = UI.TextArea("");
                    // One textbox is reused: it holds the device name in step 0 and the OTP in
                    // step 2. Its default text is built from the current UTC time.
                    var txtNameOrOtp = UI.TextBox("")
                        .SetPlaceholder(t("Give a name to remember to this 2FA"))
                        .SetText($"My-Device-{DateTime.UtcNow:yyyy-MM-dd-hh-mm}")
                        .Validation(Validation.NotEmpty, validator).Required();
                    var btnContinue = UI.Button(t("Continue")).Primary().SetIcon(Icon.ArrowRight).OnClickSpinWhile(async () =>
                    {
                        // In step 0 the trimmed name is registered on the server and the returned
                        // key is put into the recovery text area. The name is kept in the closure
                        // because the QR code and confirm calls need it later.
                        var s = step.Value;
                        if (s == 0)
                        {
                            name = txtNameOrOtp.Text.Trim();
                            var key = await UserManagement.AddTwoFactorAuthentication(uid, name);
                            textArea.Text = key;
                            step.Value = 1;
                        }
                        else if (s == 1)
                        {
                            // Moving from step 1 to step 2 clears the same textbox and gives it a
                            // new rule. For example, "12345a" or "12345" is rejected and "123456"
                            // is accepted.
                            txtNameOrOtp.SetPlaceholder(t("Enter the 6 digits OTP generated by your app"))
                                .SetText("")
                                .Validation(tb =>
                                {
                                    if (tb.Text.Length != 6 || !tb.Text.All(c => char.IsDigit(c)))
                                        return t("The OTP code must be 6 exact digits as shown in your app");
                                    else
                                        return null;
                                });
                            step.Value = 2;
                        }
                        else if (s == 2)
                        {
                            // On success the modal closes and the outer defer refreshes so the new
                            // device shows in the list. On any failure the modal stays on step 2
                            // so the user can retry.
                            try
                            {
                                await UserManagement.ConfirmTwoFactorAuthentication(uid, name, txtNameOrOtp.Text.Trim());
                                md.Hide();
                                Alert.Success(t("One time password"), t($"The one time password with label {name} is now active"));
                                defer.Refresh();
                            }
                            catch
                            {
                                Alert.Error(t("One time password"), t("Invalid OTP, try again"));
                            }
                        }
                    });
                    md.Content(
                        UI.VStack().WS().Children(
                            UI.Defer(step, async s =>
                            {
                                if (s == 0)
                                {
                                    return UI.Label(t("Device Name:")).SetContent(txtNameOrOtp);
                                }
                                else if (s == 1)
                                {
                                    var stack = UI.VStack().WS();

                                    // The QR code comes back as a blob for the chosen name. It is
                                    // turned into an object URL so an image element can show it at
                                    // 256 by 256 pixels.
                                    var blob = await UserManagement.GetTwoFactorAuthenticationQrCode(uid, name);
                                    var url = H5.Core.dom.window.URL.createObjectURL(blob);
                                    stack.Add(UI.Image(url).Width(256.px()).Height(256.px()));

                                    stack.Add(UI.Label(t("Recovery Key")).SetContent(textArea));
                                    return stack;
                                }
                                else if (s == 2)
                                {
                                    return UI.Label(t("OTP:")).SetContent(txtNameOrOtp);
                                }
                                // Any step value outside 0 to 2 throws.
                                throw new NotSupportedException();

                            }).WS().PB(48),
                            btnContinue                                               
                    ));

                    // Continue is clickable only while the validator reports Valid.
                    validator.OnValidation(v => btnContinue.IsEnabled = v == ValidationState.Valid);

                    md.Show();
                }

                // A null or empty list shows only the Configure button.
                if (list != null && list.Any())
                {
                    foreach (var name in list)
                    {
                        var row = UI.HStack().WS().Children(
                            UI.TextBlock(name).W(100.px()).Grow(1),
                            UI.Button().Tooltip(t("Remove")).SetIcon(Icon.TrashAlt).OnClickSpinWhile(() => _DeleteTwoFactorAuthentication(name))
                        );
                        stack.Add(row);
                    }
                }
                stack.Add(child);
                return stack;

                // Removes the named device on the server, then refreshes the outer defer so its
                // row disappears.
                async Task _DeleteTwoFactorAuthentication(string name)
                {
                    await UserManagement.DeleteTwoFactorAuthentication(uid, name);
                    UI.Toast().Success(t($"Two-factor authentication for device '{name}' removed"));
                    defer.Refresh();
                }
            }).WS();
            return defer;
        }

        /// <summary>
        /// Fetches the user photo as text and looks for a class="emoji X" attribute. X is parsed
        /// into Emoji ignoring case. It returns null when no attribute matches or X names no Emoji
        /// value. The initial new Emoji() is overwritten by TryParse.
        /// </summary>
        public static async Task<Emoji?> LoadEmojiIfAny()
        {
            var emoji = new Emoji();
            var logoSvg = await User.GetUserPhoto(CurrentUser.UID);
            var re = Regex.Match(logoSvg, "class=\"emoji ([^\"]*?)\"");
            if (re.Success && Enum.TryParse(re.Groups[1].Value, true, out emoji))
            {
                return emoji;
            }
            
            return null;
        }
        
        public static async Task SaveEmoji(Emoji emoji)
        {            
            // The emoji is rendered to SVG text and wrapped in an image/svg+xml blob, which is
            // uploaded as the user photo.
            var svg = Components.EmojiSelector.EmojiToSvg(emoji);
            var blob = new H5.Core.dom.Blob(new[] { svg }, new H5.Core.dom.BlobPropertyBag { type = "image/svg+xml" });
            await User.SetUserPhoto(CurrentUser.UID, blob);
            App.Sidebar.UserDataChanged();
        }

        /// <summary>
        /// Uploads the file as is. There is no try/catch here, so upload errors reach the caller.
        /// </summary>
        public static async Task SaveImage(H5.Core.dom.File file)
        {
            await User.SetUserPhoto(CurrentUser.UID, file);
            App.Sidebar.UserDataChanged();
        }


        /// <summary>
        /// Builds a blocking modal with current, new and repeated password fields. Only the new and
        /// repeated fields feed the shared validator. The rules panel re-renders on every
        /// validation pass.
        /// </summary>
        public static void ShowChangePassword()
        {
            var validator = UI.Validator();

            var pwd0 = UI.TextBox("").TextCenter().Medium().WS().UnlockHeight().H(48).MB(16).Class("signin-password").SetPlaceholder(t("Current password")).Password();
            var pwd1 = UI.TextBox("").TextCenter().Medium().WS().UnlockHeight().H(48).MB(16).Class("signin-password").SetPlaceholder(t("New password")).Validation(tb => PasswordHelper.PasswordValidator(tb.Text), validator).Password();
            // Checks emptiness first, then equality with the new password. For example, "abc"
            // against "abd" gives the mismatch message and an empty box gives the re-enter
            // message.
            var pwd2 = UI.TextBox("").TextCenter().Medium().WS().UnlockHeight().H(48).MB(16).Class("signin-password").SetPlaceholder(t("New password")).Validation(tb => tb.Text.Length == 0 ? t("Please enter your new password again") : tb.Text != pwd1.Text ? t("New password does not match") : null, validator).Password();
            var validationResult = UI.DeferSync(() => PasswordHelper.PasswordValidatorInfo(pwd1.Text));

            var md = UI.Modal(UI.TextBlock(t("Change password")).SemiBold().SetTextSize(TextSize.Large).WS())
                .LightDismiss()
                .HideCloseButton()
                .Blocking()
                .PL(16).PR(16).PT(8).PB(16)
                .ShowCloseButton();

            var btnSavePassword = UI.Button(t("Confirm")).Class("signin-btn").Primary().SemiBold().Medium().H(48).WS().SetIcon(Icon.IdCard, "", TextSize.Small, UIconsWeight.Regular, true);
            // The click is ignored while the form is invalid. The server call runs as a
            // fire-and-forget task, so the handler returns at once.
            btnSavePassword.OnClick(() => {
                if (!validator.IsValid)
                    return;
                Task.Run(async () =>
                {
                    try
                    {
                        await User.UpdateUserPassword(CurrentUser.UserName, pwd0.Text, pwd1.Text);
                        md.Hide();
                        // After a successful change the user is logged out after 1000 ms, which
                        // leaves the toast visible briefly.
                        UI.Toast().Success(t("Password changed, you'll need to login again"));

                        H5.Core.dom.window.setTimeout(
                            _ => CurrentUser.Logout(),
                            1000
                        );

                    }
                    catch (Exception e)
                    {
                        // A BadRequestException shows its message to the user; any other error
                        // gets a generic text.
                        Alert.Error(
                            t("User Password Reset"), 
                            e is BadRequestException ? t($"Unable to change password - {e.Message}") : t("Error changing password")
                        );
                    }
                    
                }).FireAndForget();

            });

            validator.OnValidation(validity =>
            {
                btnSavePassword.IsEnabled = validity == ValidationState.Valid;
                validationResult.Refresh();
            });

            // Enter moves focus from the current password to the new one, then to the repeat.
            // Enter on the repeat box fires the same click handler, which still checks validity.
            pwd0.OnKeyDown((_, e) =>
            {
                if (e.key == "Enter")
                {
                    UI.StopEvent(e);
                    pwd1.Focus();
                }
            });
            pwd1.OnKeyDown((_, e) =>
            {
                if (e.key == "Enter")
                {
                    UI.StopEvent(e);
                    pwd2.Focus();
                }
            });
            pwd2.OnKeyDown((_, e) =>
            {
                if (e.key == "Enter")
                {
                    UI.StopEvent(e);
                    btnSavePassword.RaiseOnClick(new H5.Core.dom.MouseEvent(null));
                }
            });

            md.Content(UI.VStack().W(650).PT(16).Children(
                UI.TextBlock(t("Current password")).TextLeft().PB(8),
                pwd0,
                UI.TextBlock(t("New Password")).TextLeft().PB(8),
                pwd1,
                UI.TextBlock(t("Confirm Password")).TextLeft().PB(8),
                pwd2,
                validationResult,
                btnSavePassword
            ));
            md.Show();
        }

        /// <summary>
        /// Account deletion needs the phrase typed into the box and then a yes/no confirmation.
        /// </summary>
        public static void ShowDeleteAccount()
        {
            const string phrase = "I understand";
            var txt = UI.TextBox("").SetPlaceholder(t($"type '{phrase}' here")).Required();
            var validator = new Validator();
            var modal = UI.Modal(t("Delete Account")).ShowCloseButton().Blocking().Dark();
            // Clicks are ignored while the phrase check fails, even though the button itself is
            // enabled in every state except Invalid.
            var confirm = UI.Button(t("Delete my account")).SetIcon("fal fa-trash-alt").Danger().OnClick(() =>
            {
                if (!validator.IsValid) return;

                var dlg = UI.Dialog(UI.TextBlock(t("Are you sure you want to delete your account?")));
                dlg.YesNo(
                    () =>
                    {

                        UI.Toast().Information(t("Your account will be deleted"));
                        // The delete request is not awaited, so logout runs whatever the server
                        // answers.
                        User.DeleteUser(CurrentUser.UID).FireAndForget();
                        LoginView.Logout();

                    }, () =>
                    {
                        // Choosing No closes the whole deletion modal, not just the dialog.
                        UI.Toast().Information(t("Account deletion canceled"));
                        modal.Hide();
                    },
                    b => b.SetText(t("Delete my account")).Danger().SetIcon("fal fa-trash-alt"),
                    b => b.SetText(t("Cancel")).Success()
                );

            });
            validator.OnValidation(validity => confirm.IsEnabled = (validity != ValidationState.Invalid));

            txt.Validation(tb => tb.Text.ToLower().Trim() != phrase.ToLower() ? t($"Please type '{phrase}' to delete your account") : null, validator);

            modal.Content(UI.Stack().Children(
                UI.TextBlock(t($"Please type '{phrase}' in the box below to delete your account")).AlignCenter().PB(16),
                txt.AlignCenter(),
                UI.TextBlock(t("Be careful: Your account will be permanently deleted!")).Danger().SemiBold().AlignCenter().PB(16),
                confirm.AlignCenter()
            ));

            modal.Show();
        }
    }
}
