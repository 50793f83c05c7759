/*
 * Pairs a user UID with a one-time password and token.
 */
using UID;

namespace Mosaik.Views
{
    public class UserOtpLogin
    {
        public UID128 UserUID { get; set; }

        public string OneTimePassword { get; set; }

        public string OneTimeToken { get; set; }
    }
}
