using Mosaik.Core.Shared;
using Mosaik.Schema;
using Tesserae;
using TNT;
using Mosaik.FrontEnd.AppSystem;

namespace Mosaik
{
    public static partial class App
    {
        /// <summary>Code for the left sidebar used in the web UI</summary>
        public static partial class Sidebar
        {


            /// <summary>Saves the current sub-tabs and user model enumerator</summary>
            static void SearchHistoryActions()
            {
                // Runs after every navigation to find which model button, if any, tracks the new
                // state.
                Navigate.After.ListenAlways((sender, a) => {
                    // set the search code of the user model
                    if (CurrentUser.Preferences.SearchCodes != null) // only do this if the user logged in
                    {
                        for (var i = 0; i < TabInterfaceView.ModelButtonsArray.Length; i++)
                        {
                            var id = TabInterfaceView.ModelButtonsArray[i];

                            // Only the first entry uses its stored id; the others use an id built
                            // from their index.
                            if (i != 0)
                            {
                                id = "tss-sidebar-searchoptions-" + i;
                            }

                            if (UserModel.IsTracking(a.State, true, id))
                            {
                                TabInterfaceView.UserModelsArray[i]._useButton._unnamedmenu();
                                var s = UserModel.ParseCodeSearch(a.Search);// this search might not intersect with the choices of the user model, so that needs
                                // to be checked
                                UserModel c;
                                // Stops scanning at the first tracked model whose search is not a
                                // known user search.
                                if (UserSearches.GetByUid(s) is UserModel z)
                                    c = z;
                                else
                                    break;
                            }
                        }
                    }
                });
            }
        }
    }
}
