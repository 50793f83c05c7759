using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;
using UID;
using static H5.Core.dom;

namespace Mosaik.API
{
    /// <summary>The signed-in user: profile, preferences, photo, password.</summary>
    public static class User
    {
        public sealed class Profile
        {
            public UID128 UID { get; set; }
            public string ProfileName { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Email { get; set; }
        }

        public static Task UpdateProfile(UserInfo info) => REQ.New("users", "profile").WithBody(info).PostAsync();

        public static async Task<UserPreferencesShared> GetPreferences() => await REQ.New("users", "preferences").GetAsync<UserPreferencesShared>() ?? new UserPreferencesShared();
        public static Task SetPreferences(UserPreferencesShared preferences) => REQ.New("users", "preferences").WithBody(preferences).PostAsync();
        public static Task UpdatePreferences(UserPreferencesShared preferences) => SetPreferences(preferences);

        /// <summary>Saves changes to the preferences one after another, each on the latest stored value.</summary>
        public static SettingSaver<UserPreferencesShared> SettingSaverForUserPreferences() => new SettingSaver<UserPreferencesShared>(GetPreferences, SetPreferences);

        /// <summary>The user's profiles (the main one's name holds ":main").</summary>
        public static async Task<ReadOnlyArray<Profile>> GetProfiles() => new ReadOnlyArray<Profile>(await REQ.New("users", "profiles").GetAsync<Profile[]>() ?? new Profile[0]);

        /// <summary>A long-lived token with which the desktop app connects to this workspace.</summary>
        public static Task<string> GetDesktopRefreshToken(string serverURL) => REQ.New("users", "desktop-refresh-token").WithParameter("server", serverURL).GetAsync<string>();

        public static Task SetPreferedLanguage(Language language) => REQ.New("users", "language").WithParameter("language", Tesserae.Languages.EnumToCode(language)).PostAsync();

        public static Task UpdateUser(UID128 uid, UserData data) => REQ.New("users", "user", uid).WithBody(data).PutAsync();
        public static Task DeleteUser(UID128 uid) => REQ.New("users", "user", uid).DeleteAsync();

        public static Task UpdateUserPassword(string userName, string currentPassword, string newPassword)
            => REQ.New("users", "password").WithBody(new { UserName = userName, CurrentPassword = currentPassword, NewPassword = newPassword }).PutAsync();

        /// <summary>The user's photo as text (an SVG when the photo is an emoji).</summary>
        public static Task<string> GetUserPhoto(UID128 uid) => REQ.New("users", "user", uid, "photo").GetAsync();
        public static Task SetUserPhoto(UID128 uid, Blob photo) => REQ.New("users", "user", uid, "photo").WithBlob(photo, "file").PostAsync();
    }
}
