/*
 * Login response read as a plain JavaScript object through the H5 ObjectLiteral attribute; aud,
 * exp, iss and nbf use the standard JWT claim names.
 */
using H5;
using UID;

namespace Mosaik.Views
{
    [ObjectLiteral]
    internal class UserLoginResponse
    {
        public string Email { get; }

        public string FirstName { get; }

        public string IsAdmin { get; }

        public string LastName { get; }

        public string PwdChanged { get; }

        public string RenewExp { get; }

        public string Roles { get; }

        public string AccessGroups { get; }

        public UID128 UID { get; }

        public string UserName { get; }

        public string aud { get; }

        public long exp { get; }

        public string iss { get; }

        public long nbf { get; }

        public UID128 OneTimePasswordRequiredFor { get; }
    }
}
