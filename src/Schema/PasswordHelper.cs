using Tesserae;
using static TNT.T;

namespace Mosaik.Schema
{
    /// <summary>Checks a new password against PasswordRules and shows which rules it meets.</summary>
    public static class PasswordHelper
    {
        /// <summary>Null when the password is acceptable, else what is wrong with it.</summary>
        public static string PasswordValidator(string password)
        {
            password ??= "";
            if (password.Length == 0) return t("Please enter your new password");
            if (!PasswordRules.HasMinimumLength(password)) return t($"The password must have at least {PasswordRules.MinimumLength} characters");
            if (PasswordRules.Score(password) < 2) return t("The password is too weak: mix upper and lower case letters, digits and symbols");
            return null;
        }

        /// <summary>The password rules, each marked as met or not by the given password.</summary>
        public static IComponent PasswordValidatorInfo(string password)
        {
            IComponent Rule(bool met, string text) => Tesserae.UI.TextBlock((met ? "✓ " : "• ") + text).Small().Foreground(met ? "var(--tss-success-background-color)" : "var(--tss-secondary-foreground-color)");

            return Tesserae.UI.VStack().Children(
                Rule(PasswordRules.HasMinimumLength(password), t($"At least {PasswordRules.MinimumLength} characters")),
                Rule(PasswordRules.HasUpperCase(password) && PasswordRules.HasLowerCase(password), t("Upper and lower case letters")),
                Rule(PasswordRules.HasDigit(password), t("A digit")),
                Rule(PasswordRules.HasSymbol(password), t("A symbol")));
        }
    }
}
