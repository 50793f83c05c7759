using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;
using UID;

namespace Mosaik.API
{
    /// <summary>People and organizations the user deals with most.</summary>
    public static class Contacts
    {
        /// <summary>The sources the contacts come from (names).</summary>
        public static async Task<string[]> ListContactSources() => await REQ.New("contacts", "sources").GetAsync<string[]>() ?? new string[0];
        public static async Task<ReadOnlyArray<ContactData>> ListMostPopularContacts() => new ReadOnlyArray<ContactData>(await REQ.New("contacts", "popular").GetAsync<ContactData[]>() ?? new ContactData[0]);
        public static async Task<ReadOnlyArray<OrganizationData>> ListMostPopularOrganizations() => new ReadOnlyArray<OrganizationData>(await REQ.New("contacts", "organizations", "popular").GetAsync<OrganizationData[]>() ?? new OrganizationData[0]);
        /// <summary>The contact with this e-mail address (made if there is none).</summary>
        public static Task<UID128> FromEmail(string email) => REQ.New("contacts", "from-email").WithParameter("email", email).GetAsync<UID128>();
    }
}
