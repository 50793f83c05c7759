/*
 * Thin client for the server's spaces routes: each method builds a REQ from path segments, adds a
 * body or query parameter where needed, and sends one HTTP verb. Collection spaces live under
 * spaces/space and saved-search spaces under spaces/saved-search, each with get, create (answers
 * the new id), update by PUT and more. Array reads turn a null answer into an empty result.
 * DownloadSpace first fetches a file token, then hands the download URL to the browser.
 */
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;
using UID;
using static H5.Core.dom;

namespace Mosaik.API
{
    /// <summary>Spaces: user-defined collections of nodes and saved searches.</summary>
    public static class Spaces
    {
        public sealed class ParentSpaces
        {
            /// <summary>
            /// Starts as an empty array, so an answer that omits the field still yields no spaces
            /// rather than null.
            /// </summary>
            public UserDefinedSpaceMetadata[] SpacesMetadata { get; set; } = new UserDefinedSpaceMetadata[0];
        }

        public static Task<SpacesMetadata> GetSpacesMetadata() => REQ.New("spaces", "metadata").WithoutProgressBar().GetAsync<SpacesMetadata>();
        /// <summary>The spaces that hold the node.</summary>
        public static async Task<ParentSpaces> GetParentSpaces(UID128 nodeUID) => await REQ.New("spaces", "parents", nodeUID).GetAsync<ParentSpaces>() ?? new ParentSpaces();

        public static Task<UserDefinedSpaceMetadata> Get(UID128 spaceUID) => REQ.New("spaces", "space", spaceUID).GetAsync<UserDefinedSpaceMetadata>();
        public static Task<UID128> CreateSpace(UserDefinedSpaceMetadata space) => REQ.New("spaces", "space").WithBody(space).PostAsync<UID128>();
        public static Task UpdateSpace(UID128 spaceUID, UserDefinedSpaceMetadata space) => REQ.New("spaces", "space", spaceUID).WithBody(space).PutAsync();
        public static Task DeleteSpace(UID128 spaceUID) => REQ.New("spaces", "space", spaceUID).DeleteAsync();
        /// <summary>
        /// Same DELETE as DeleteSpace with withUploadedFiles=true added, asking the server to also
        /// remove the files uploaded into the space.
        /// </summary>
        public static Task DeleteSpaceAndUploadedFiles(UID128 spaceUID) => REQ.New("spaces", "space", spaceUID).WithParameter("withUploadedFiles", true).DeleteAsync();
        /// <summary>
        /// A null answer becomes an empty array before it is wrapped read-only, so callers never
        /// get null.
        /// </summary>
        public static async Task<ReadOnlyArray<SpaceContent>> ListSpaceContent(UID128 spaceUID) => new ReadOnlyArray<SpaceContent>(await REQ.New("spaces", "space", spaceUID, "content").GetAsync<SpaceContent[]>() ?? new SpaceContent[0]);
        public static Task AddToCollection(UID128 spaceUID, UID128 nodeUID) => REQ.New("spaces", "space", spaceUID, "content", nodeUID).PostAsync();
        public static Task RemoveFromCollection(UID128 spaceUID, UID128 nodeUID) => REQ.New("spaces", "space", spaceUID, "content", nodeUID).DeleteAsync();

        /// <summary>Downloads the space's files as one zip (the browser saves it).</summary>
        public static async Task DownloadSpace(UID128 spaceUID)
        {
            // The download is a page navigation, which carries no request body, so the token from
            // Files.GetFileToken travels as a query parameter.
            var token = await Files.GetFileToken(spaceUID);
            window.location.href = REQ.New("spaces", "space", spaceUID, "download").WithParameter("token", token).GetURL();
        }

        public static Task<SavedSearchSpaceMetadata> GetSavedSearchSpace(UID128 spaceUID) => REQ.New("spaces", "saved-search", spaceUID).GetAsync<SavedSearchSpaceMetadata>();
        public static Task<UID128> CreateSavedSearchSpace(SavedSearchSpaceMetadata space) => REQ.New("spaces", "saved-search").WithBody(space).PostAsync<UID128>();
        public static Task UpdateSavedSearchSpace(UID128 spaceUID, SavedSearchSpaceMetadata space) => REQ.New("spaces", "saved-search", spaceUID).WithBody(space).PutAsync();
        public static Task MarkSavedSearchSpaceAsRead(UID128 spaceUID) => REQ.New("spaces", "saved-search", spaceUID, "read").WithoutProgressBar().PostAsync();
    }
}
