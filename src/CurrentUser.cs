/*
 * Holds the signed-in user's identity, roles, access groups and licence details in static
 * properties shared by the whole front end. Set fills them all at once and can start the support
 * chat. Clear empties them again, including Preferences, but leaves AppName, LicensedTo and
 * IsDesktopApp unchanged. Logout clears nothing itself; it only raises onLogout for its
 * subscribers. The derived properties are computed on every read, so they follow the latest Set or
 * Clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mosaik.Schema;
using UID;

namespace Mosaik
{
    /// <summary>
    /// The signed-in user as read from the sign-in token. Empty (no UID, no token) while nobody is signed in.
    /// </summary>
    public static class CurrentUser
    {
        public static string AuthToken { get; private set; }
        public static UID128 UID { get; private set; }
        public static string UserName { get; private set; }
        public static string FirstName { get; set; }
        public static string LastName { get; set; }
        public static string Email { get; set; }
        public static bool IsAdmin { get; private set; }
        public static HashSet<UserRole> Roles { get; private set; } = new HashSet<UserRole>();
        public static HashSet<UID128> AccessGroups { get; private set; } = new HashSet<UID128>();
        public static string AppName { get; private set; }
        public static string LicensedTo { get; private set; }
        public static bool IsDesktopApp { get; private set; }

        /// <summary>The user's preferences as last read from or written to the server; null until loaded.</summary>
        public static UserPreferencesShared Preferences { get; set; }

        /// <summary>Raised by Logout; the sign-in view subscribes to clear the session.</summary>
        public static event EventHandler onLogout;

        /// <summary>
        /// Joins the non-blank name parts with a space, so "Ann" with a null last name gives "Ann".
        /// When both parts are blank it falls back to UserName, which may itself be null.
        /// </summary>
        public static string FullName => string.Join(" ", new[] { FirstName, LastName }.Where(s => !string.IsNullOrWhiteSpace(s))) is var n && n.Length > 0 ? n : UserName;
        /// <summary>
        /// Prefers the user name, and falls back to FullName when the user name is blank.
        /// </summary>
        public static string UserHandle => string.IsNullOrWhiteSpace(UserName) ? FullName : UserName;

        public static bool IsGuest => string.Equals(UserName, "guest", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// Both a user set without a token and a cleared user count as placeholders.
        /// </summary>
        public static bool IsPlaceholderUser => string.IsNullOrEmpty(AuthToken);
        /// <summary>
        /// True when the admin flag is set but the Admin role is absent from Roles.
        /// </summary>
        public static bool IsOnlyReadOnlyAdmin => IsAdmin && !Roles.Contains(UserRole.Admin);

        // A user of the organization the workspace is licensed to (same e-mail domain as the licensee name).
        public static bool IsCuriosityInternal => !string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(LicensedTo) && Email.EndsWith("@" + LicensedTo, StringComparison.OrdinalIgnoreCase);

        public static bool IsAdminOrHas(UserRole role) => IsAdmin || Roles.Contains(role);

        public static void Set(string token, UID128 uid, string userName, string firstName, string lastName, string email, bool isAdmin,
                               HashSet<UserRole> roles, HashSet<UID128> accessGroups, string appName, string licensedTo, bool isDesktopApp, bool activateSupport = true)
        {
            AuthToken = token;
            UID = uid;
            UserName = userName;
            FirstName = firstName;
            LastName = lastName;
            Email = email;
            IsAdmin = isAdmin;
            // Null sets are replaced with empty ones, so Roles and AccessGroups are never null
            // when callers test them.
            Roles = roles ?? new HashSet<UserRole>();
            AccessGroups = accessGroups ?? new HashSet<UID128>();
            AppName = appName;
            LicensedTo = licensedTo;
            IsDesktopApp = isDesktopApp;

            // The support chat starts only when there is an e-mail and activateSupport is true.
            // FullName is read here, after the name fields above have been set.
            if (activateSupport && !string.IsNullOrWhiteSpace(email))
                Mosaik.FrontEnd.Core.SupportChat.Activate(FullName, email);
        }

        public static void Clear()
        {
            AuthToken = null;
            UID = default;
            UserName = null;
            FirstName = null;
            LastName = null;
            Email = null;
            IsAdmin = false;
            Roles = new HashSet<UserRole>();
            AccessGroups = new HashSet<UID128>();
            Preferences = null;
        }

        public static void Logout() => onLogout?.Invoke(null, EventArgs.Empty);
    }
}
