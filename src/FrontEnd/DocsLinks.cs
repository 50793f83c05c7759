namespace Mosaik.FrontEnd
{
    /// <summary>The documentation and legal pages the app links to.</summary>
    public static class DocsLinks
    {
        public const string Root = "https://docs.example";
        public const string TermsOfService = Root + "/legal/terms-of-service";
        public const string PrivacyPolicy = Root + "/legal/privacy-policy";
        public const string UsingSearch = Root + "/using/search";
        public const string Feedback = Root + "/feedback";
    }
}
