/*
 * Maps command kinds and known search providers to relative SVG paths for the desktop front end.
 * Both methods are stateless switches. The OpenFolder branch is the only one that looks beyond its
 * argument, reading the operating system from the Electron bridge on each call. Unmatched values
 * in either switch return the same commands/missing.svg instead of throwing, so an enum member
 * without a case shows a placeholder. Several distinct values share one file, so changing an asset
 * path can affect more than one command.
 */
using UID;

namespace GraphDB.Schema
{
    public static class MapCommandIcon
    {
        /// <summary>
        /// Returns a single path, unlike MapFilterIcon.Get, which returns a pair; the paths are
        /// relative to the front end's asset root.
        /// </summary>
        public static string Get(CommandIcon icon)
        {
            switch (icon)
            {
                // OpenApp points at the application logo in assets/img itself, outside the icons
                // folder used by every other branch in this class.
                case CommandIcon.OpenApp:
                    {
                        return "./assets/img/curiosity-logo.svg";
                    }
                case CommandIcon.ExitApp:
                    {
                        return "./assets/img/icons/commands/exit-app.svg";
                    }
                case CommandIcon.Shutdown:
                    {
                        return "./assets/img/icons/commands/shutdown.svg";
                    }
                case CommandIcon.Restart:
                    {
                        return "./assets/img/icons/commands/restart.svg";
                    }
                // Sleep and Settings use files directly under icons, while Shutdown, Restart,
                // Lock, LogOff and EmptyBin use the commands subfolder.
                case CommandIcon.Sleep:
                    {
                        return "./assets/img/icons/sleep.svg";
                    }
                case CommandIcon.Lock:
                    {
                        return "./assets/img/icons/commands/lock.svg";
                    }
                case CommandIcon.LogOff:
                    {
                        return "./assets/img/icons/commands/logout.svg";
                    }
                case CommandIcon.EmptyBin:
                    {
                        return "./assets/img/icons/commands/empty-bin.svg";
                    }
                case CommandIcon.Settings:
                    {
                        return "./assets/img/icons/cog.svg";
                    }
                case CommandIcon.ConnectApps:
                    {
                        return "./assets/img/icons/commands/connect-app.svg";
                    }
                // Uses the same OS test and paths as the Folder case of MapFilterIcon.Get: any OS
                // value other than MacOS gets the Windows folder.
                case CommandIcon.OpenFolder:
                    {
                        return Mosaik.FrontEnd.Desktop.ElectronBridge.OS == Mosaik.FrontEnd.Desktop.OS.MacOS
                            ? "./assets/img/icons/desktop-folders/folder-macos.svg"
                            : "./assets/img/icons/desktop-folders/folder-windows.svg";
                    }
                case CommandIcon.ShowDesktop:
                    {
                        return "./assets/img/icons/commands/desktop.svg";
                    }
                // OpenSpaces and OpenCalendars reuse the files that MapFilterIcon maps for Spaces
                // and Calendar, so these icons match between filters and commands.
                case CommandIcon.OpenSpaces:
                    {
                        return "./assets/img/icons/spaces.svg";
                    }
                case CommandIcon.OpenCalendars:
                    {
                        return "./assets/img/icons/calendar.svg";
                    }
                // OpenInboxes uses mail-inbox.svg, not the email.svg used by the Email filters.
                case CommandIcon.OpenInboxes:
                    {
                        return "./assets/img/icons/mail-inbox.svg";
                    }
                // The Google document kinds read from the app subfolder, whereas GoogleDrive and
                // Gmail below use the logos subfolder.
                case CommandIcon.GoogleDoc:
                    {
                        return "./assets/img/icons/app/google-docs.svg";
                    }
                case CommandIcon.GoogleSheet:
                    {
                        return "./assets/img/icons/app/google-sheets.svg";
                    }
                case CommandIcon.GoogleSlides:
                    {
                        return "./assets/img/icons/app/google-slides.svg";
                    }
                case CommandIcon.GoogleDrawing:
                    {
                        return "./assets/img/icons/app/google-drawings.svg";
                    }
                case CommandIcon.GoogleDrive:
                    {
                        return "./assets/img/icons/logos/google-drive.svg";
                    }
                case CommandIcon.Gmail:
                    {
                        return "./assets/img/icons/logos/gmail.svg";
                    }
                case CommandIcon.MicrosoftOutlook:
                    {
                        return "./assets/img/icons/logos/outlook.svg";
                    }
                // CommandIcon spells this member Github, while FilterIcon uses GitHub; both return
                // logos/github.svg.
                case CommandIcon.Github:
                    {
                        return "./assets/img/icons/logos/github.svg";
                    }
                case CommandIcon.Slack:
                    {
                        return "./assets/img/icons/logos/slack.svg";
                    }
                // SlackChannel returns the same logo as Slack, so channels get no distinct icon.
                case CommandIcon.SlackChannel:
                    {
                        return "./assets/img/icons/logos/slack.svg";
                    }
                case CommandIcon.MicrosoftOneDrive:
                    {
                        return "./assets/img/icons/logos/onedrive.svg";
                    }
                // The OneDrive document kinds and the SharePoint document kinds below map to the
                // same three files, microsoft-word, microsoft-excel and microsoft-powerpoint. A
                // doc, sheet or slides command therefore looks the same whichever store it comes
                // from.
                case CommandIcon.MicrosoftOneDriveDoc:
                    {
                        return "./assets/img/icons/app/microsoft-word.svg";
                    }
                case CommandIcon.MicrosoftOneDriveSheet:
                    {
                        return "./assets/img/icons/app/microsoft-excel.svg";
                    }
                case CommandIcon.MicrosoftOneDriveSlides:
                    {
                        return "./assets/img/icons/app/microsoft-powerpoint.svg";
                    }
                case CommandIcon.MicrosoftSharePoint:
                    {
                        return "./assets/img/icons/logos/sharepoint.svg";
                    }
                case CommandIcon.MicrosoftSharePointDoc:
                    {
                        return "./assets/img/icons/app/microsoft-word.svg";
                    }
                case CommandIcon.MicrosoftSharePointSheet:
                    {
                        return "./assets/img/icons/app/microsoft-excel.svg";
                    }
                case CommandIcon.MicrosoftSharePointSlides:
                    {
                        return "./assets/img/icons/app/microsoft-powerpoint.svg";
                    }
                // CheckForUpdates, SendEmail and NewNote use files directly under icons rather
                // than under commands.
                case CommandIcon.CheckForUpdates:
                    {
                        return "./assets/img/icons/updated.svg";
                    }
                case CommandIcon.SendEmail:
                    {
                        return "./assets/img/icons/send-email.svg";
                    }
                case CommandIcon.NewNote:
                    {
                        return "./assets/img/icons/new-note.svg";
                    }
                // Fallback for any CommandIcon without a case.
                default:
                    {
                        return "./assets/img/icons/commands/missing.svg";
                    }
            }
        }

        /// <summary>
        /// Picks a logo for a search template command from its KnownProvider value; because it is
        /// internal, only code in this assembly can call it.
        /// </summary>
        internal static string GetForProvider(KnownSearchProviders knownProvider)
        {
            switch (knownProvider)
            {
                // Google and GoogleMaps have separate logos, unlike the Bing pair below.
                case KnownSearchProviders.Google:
                    {
                        return "./assets/img/icons/logos/google.svg";
                    }
                case KnownSearchProviders.GoogleMaps:
                    {
                        return "./assets/img/icons/logos/google-maps.svg";
                    }
                // Bing, BingMaps and MicrosoftAcademic all resolve to the shared microsoft.svg, so
                // their icons cannot be told apart.
                case KnownSearchProviders.Bing:
                    {
                        return "./assets/img/icons/logos/microsoft.svg";
                    }
                case KnownSearchProviders.BingMaps:
                    {
                        return "./assets/img/icons/logos/microsoft.svg";
                    }
                case KnownSearchProviders.HereMaps:
                    {
                        return "./assets/img/icons/logos/here-maps.svg";
                    }
                case KnownSearchProviders.Yahoo:
                    {
                        return "./assets/img/icons/logos/yahoo.svg";
                    }
                case KnownSearchProviders.DuckDuckGo:
                    {
                        return "./assets/img/icons/logos/duckduckgo.svg";
                    }
                case KnownSearchProviders.StackOverflow:
                    {
                        return "./assets/img/icons/logos/stackoverflow.svg";
                    }
                case KnownSearchProviders.LinkedIn:
                    {
                        return "./assets/img/icons/logos/linkedin.svg";
                    }
                case KnownSearchProviders.Twitter:
                    {
                        return "./assets/img/icons/logos/twitter.svg";
                    }
                case KnownSearchProviders.YouTube:
                    {
                        return "./assets/img/icons/logos/youtube.svg";
                    }
                case KnownSearchProviders.Wikipedia:
                    {
                        return "./assets/img/icons/logos/wikipedia.svg";
                    }
                case KnownSearchProviders.PubMed:
                    {
                        return "./assets/img/icons/logos/pubmed.svg";
                    }
                case KnownSearchProviders.MicrosoftAcademic:
                    {
                        return "./assets/img/icons/logos/microsoft.svg";
                    }
                case KnownSearchProviders.SemanticScholar:
                    {
                        return "./assets/img/icons/logos/semantic-scholar.svg";
                    }
                case KnownSearchProviders.GoogleScholar:
                    {
                        return "./assets/img/icons/logos/google-scholar.svg";
                    }
                case KnownSearchProviders.arXiv:
                    {
                        return "./assets/img/icons/logos/arxiv.svg";
                    }
                case KnownSearchProviders.WolframAlpha:
                    {
                        return "./assets/img/icons/logos/wolframalpha.svg";
                    }
                case KnownSearchProviders.Giphy:
                    {
                        return "./assets/img/icons/logos/giphy.svg";
                    }
                // Emoji and ChatGPT are the only providers whose icons sit directly under icons
                // instead of logos; ChatGPT shares ai.svg with the ChatGPT filter.
                case KnownSearchProviders.Emoji:
                    {
                        return "./assets/img/icons/emoji.svg";
                    }
                case KnownSearchProviders.ChatGPT:
                    {
                        return "./assets/img/icons/ai.svg";
                    }
                case KnownSearchProviders.Unsplash:
                    {
                        return "./assets/img/icons/logos/unsplash.svg";
                    }
                case KnownSearchProviders.GrepApp:
                    {
                        return "./assets/img/icons/logos/grepapp.svg";
                    }
                case KnownSearchProviders.IconFinder:
                    {
                        return "./assets/img/icons/logos/iconfinder.svg";
                    }
                // Unmatched providers get the same commands/missing.svg as the fallback in Get, so
                // both cases look alike on screen.
                default:
                    {
                        return "./assets/img/icons/commands/missing.svg";
                    }
            }
        }
    }
}
