namespace Mosaik.Settings
{
    /// <summary>
    /// The sign-in options as the sign-in page reads them (Settings.SignIn.ShowSignUp): those of the app's settings.
    /// </summary>
    public static class SignIn
    {
        public static bool ShowSignUp => App.Settings.SignIn.ShowSignUp;
    }
}
