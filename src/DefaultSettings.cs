/*
 * Holds the app-level configuration: optional delegates that replace the home, search,
 * saved-search and space views, a hook that edits the command bar's search requests, nested
 * settings objects for sign-in, files, cards and privacy, and extra app commands.
 * DefaultSettings.Get builds an instance in which each nested object comes from its own Default
 * factory and ExtraAppCommands is an empty array. It leaves the four view delegates and
 * CommandBarModifier null. Get passes appName on to SignInSettings.Default, whose body ignores it.
 */
using Mosaik.Schema;
using System.Diagnostics.CodeAnalysis;
using Tesserae;
using Tesserae.HTML;

namespace Mosaik
{
    public static partial class App
    {
        public sealed class DefaultSettings
        {
            public System.Func<Parameters, IComponent> HomeView { get; set; }
            public System.Func<Parameters, IComponent> SearchView { get; set; }
            public System.Func<UID.UID128, SavedSearchSpaceMetadata, IComponent> CustomSavedSearchView { get; set; }
            public System.Func<UID.UID128, UserDefinedSpaceMetadata, ReadOnlyArray<SpaceContent>, IComponent> CustomSpaceView { get; set; }
            public System.Action<CommandBarSearches> CommandBarModifier { get; set; }

            public SignInSettings SignIn { get; set; }
            public FileSettings Files { get; set; }
            public CardsSettings Cards { get; set; }
            public PrivacySettings Privacy { get; set; }

            public CommandDefinition[] ExtraAppCommands { get; set; }

            /// <summary>
            /// After Get, the four nested settings objects are non-null, so callers can set their
            /// properties directly, and ExtraAppCommands is an empty array rather than null.
            /// </summary>
            internal static DefaultSettings Get(string appName) => new DefaultSettings()
            {
                SignIn = SignInSettings.Default(appName),
                Files = FileSettings.Default(),
                Cards = CardsSettings.Default(),
                Privacy = PrivacySettings.Default(),
                ExtraAppCommands = System.Array.Empty<CommandDefinition>()
            };
        }

        /// <summary>
        /// Carries the main, command and filter search requests given to CommandBarModifier, which
        /// may change any of the three.
        /// </summary>
        public class CommandBarSearches
        {
            public SearchRequest Main { get; set; }
            public SearchRequest Commands { get; set; }
            public SearchRequest Filters { get; set; }
        }

        public class SignInSettings
        {
            /// <summary>
            /// Every sign-in flag starts false and both delegates start null, so a default instance
            /// turns on no guest, auto sign-in or sign-up behaviour.
            /// </summary>
            public bool EnableGuestAccount { get; set; } = false;
            public bool AutoSignInSSO { get; set; } = false;

            public System.Action OnSsoSignIn { get; set; } = null;

            public bool AutoSignInGuest { get; set; } = false;

            public bool ShowSignUp { get; set; } = false;

            public System.Func<IComponent> PrivacyPolicy { get; set; } = null;

            /// <summary>
            /// The appName argument is not used, so the result is the same as a plain new
            /// SignInSettings().
            /// </summary>
            internal static SignInSettings Default(string appName) => new SignInSettings()
            {

            };
        }

        public class FileSettings
        {
            /// <summary>
            /// Both transformers map a file's schema info to a string and start out null.
            /// </summary>
            public System.Func<Mosaik.Schema.FileInfo, string> FilePathTransformer { get; set; } = null;
            public System.Func<Mosaik.Schema.FileInfo, string> FileLabelTransformer { get; set; } = null;

            internal static FileSettings Default() => new FileSettings()
            {
            };
        }

        public class PrivacySettings
        {
            public bool AnonymizeNonAdminUsers { get; set; } = false;
            public IComponent PrivacyMessage { get; set; } = null;
            public IComponent TermsOfService { get; set; } = null;

            /// <summary>
            /// These assignments repeat the property initializers, so the result equals new
            /// PrivacySettings().
            /// </summary>
            internal static PrivacySettings Default() => new PrivacySettings()
            {
                AnonymizeNonAdminUsers = false,
                PrivacyMessage = null,
                TermsOfService = null
            };
        }

        public class CardsSettings
        {
            /// <summary>
            /// Receives a card header component to adjust, and starts null.
            /// </summary>
            public System.Action<Mosaik.Components.Header> CustomizeHeaders { get; set; } = null;

            internal static CardsSettings Default() => new CardsSettings()
            {

            };
        }
    }
}
