/*
 * Declares the tip identifiers under the schema namespace. The members mix several naming styles
 * and are used exactly as written.
 */
namespace Mosaik.Schema
{
    /// <summary>The tips the tutorial can show once each; the server keeps which ones a user has seen.</summary>
    public enum UserTips
    {
        /// <summary>
        /// No explicit numbers are given, so each member's number is its position. Inserting a
        /// member shifts every member after it, which matters wherever the number rather than the
        /// name is stored or sent.
        /// </summary>
        CREATE_CAL_EVENT, CloseExpandSidebar, ConfigureFacetsTip, ContactsOrgSearchAll, ContactsPeopleSearchAll, DraftWithAISecondButtons, EditEvent, EmailComposerViewAttachments, EmailComposerViewCCBCC, FilesOverview_ConfigureBalanced, FilesOverview_ConfigureGrid, FilesOverview_ConfigurePause, FilesOverview_ConfigurePerformance, FilesOverview_OptionsPause, HomeViewSettings, KeyboardNavigation, SET_AUTO_SYNC, SET_CAL_FILTER, SET_CAL_PREFFERENCE, SET_CAL_VIEW, SidebarGoForward, TRYT_EMAIL_INBOX_ATTACHMENTS_SEARCH_1, TRYT_EMAIL_INBOX_SYNC_1, TRYT_NEW_EMAIL_1, Tip11_Apps, Tip12_AppsAdditional, Tip13_ComputerFilesAdditional, Tip15_Apps, Tip16_Feeds, Tip19_SpacesAdditional, Tip1_Inbox, Tip1_Inbox_Additional, Tip2_Calendar, Tip39_LearnAndSupport_AlwaysUpForData, Tip3_ComputerFiles, Tip40_YourAIAssistant, Tip41_ClipboardHistory, Tip42_Notes, Tip44_PersonalizedThemes, Tip45_AI_OutOfTheBox, Tip46_AISearch, Tip47_AboutAndSearchIndexSchedule, Tip4_Contacts, Tip5_Preferences, Tip6_Help, Tip8_Spaces, TipSearchRanking, TipSearchResultInfo, TipSelectResults, UseFacetsTip, openFolder, syncFolder, syncNow
    }
}
