/*
 * Carries the data for confirming an account as one request object. The parameterless constructor
 * serves deserialization, and the other constructor fills every property at once.
 */
namespace Mosaik.Schema
{
    /// <summary>Confirms a new account with the one-time code sent to its email.</summary>
    public class ConfirmAccountRequest
    {
        public ConfirmAccountRequest() { }

        /// <summary>
        /// Each argument maps one to one onto the property of the same name.
        /// </summary>
        public ConfirmAccountRequest(string otpCode, string email, string firstName, string lastName, string desktopToken)
        {
            OtpCode = otpCode;
            Email = email;
            FirstName = firstName;
            LastName = lastName;
            DesktopToken = desktopToken;
        }

        public string OtpCode { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DesktopToken { get; set; }
    }
}
