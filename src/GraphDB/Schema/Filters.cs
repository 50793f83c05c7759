/*
 * Turns a FilterIcon value into asset paths for the desktop front end, and declares the small
 * metadata types that implement IFilterMetadata. MapFilterIcon.Get is a stateless switch in which
 * each case returns a fixed relative path. The one exception is Folder, which checks the operating
 * system reported by the Electron bridge on every call. The second tuple element is null in every
 * branch, so callers that read an animation URL from this method always get null. The filter
 * classes hold only auto-properties, with no attributes or logic of their own.
 */
using Mosaik;
using System;
using UID;

namespace GraphDB.Schema
{
    public static class MapFilterIcon
    {
        /// <summary>
        /// Returns a pair whose first element is relative to the front end's asset root; any value
        /// without its own case falls through to the missing-icon path rather than throwing.
        /// </summary>
        public static (string iconUrl, string animationUrl) Get(FilterIcon icon)
        {
            switch (icon)
            {
                case FilterIcon.Folder:
                    {
                        // ElectronBridge.OS is read on each call: MacOS gets the macOS folder art,
                        // and every other OS value gets the Windows art. MapCommandIcon.Get
                        // returns the same two paths for OpenFolder.
                        return (Mosaik.FrontEnd.Desktop.ElectronBridge.OS == Mosaik.FrontEnd.Desktop.OS.MacOS
                            ? "./assets/img/icons/desktop-folders/folder-macos.svg"
                            : "./assets/img/icons/desktop-folders/folder-windows.svg", null);
                    }
                case FilterIcon.File:
                    {
                        return ("./assets/img/icons/files.svg", null);
                    }
                case FilterIcon.Messages:
                    {
                        return ("./assets/img/icons/messages.svg", null);
                    }
                case FilterIcon.Computer:
                    {
                        return ("./assets/img/icons/laptop.svg", null);
                    }
                // Email and Emails share one block, so both return email.svg.
                case FilterIcon.Email:
                case FilterIcon.Emails:
                    {
                        return ("./assets/img/icons/email.svg", null);
                    }
                // Third-party services take their icons from the logos subfolder, while most
                // generic kinds, such as File or Calendar, use files directly under icons.
                case FilterIcon.MicrosoftOutlook:
                    {
                        return ("./assets/img/icons/logos/outlook.svg", null);
                    }
                case FilterIcon.Gmail:
                    {
                        return ("./assets/img/icons/logos/gmail.svg", null);
                    }
                case FilterIcon.Slack:
                    {
                        return ("./assets/img/icons/logos/slack.svg", null);
                    }
                case FilterIcon.Confluence:
                    {
                        return ("./assets/img/icons/logos/confluence.svg", null);
                    }
                case FilterIcon.Jira:
                    {
                        return ("./assets/img/icons/logos/jira.svg", null);
                    }
                case FilterIcon.MicrosoftTeams:
                    {
                        return ("./assets/img/icons/logos/microsoft-teams.svg", null);
                    }
                case FilterIcon.GoogleDrive:
                    {
                        return ("./assets/img/icons/logos/google-drive.svg", null);
                    }
                case FilterIcon.Dropbox:
                    {
                        return ("./assets/img/icons/logos/dropbox.svg", null);
                    }
                case FilterIcon.MicrosoftSharepoint:
                    {
                        return ("./assets/img/icons/logos/sharepoint.svg", null);
                    }
                case FilterIcon.MicrosoftOneDrive:
                    {
                        return ("./assets/img/icons/logos/onedrive.svg", null);
                    }
                case FilterIcon.GitHub:
                    {
                        return ("./assets/img/icons/logos/github.svg", null);
                    }
                case FilterIcon.Notion:
                    {
                        return ("./assets/img/icons/logos/notion.svg", null);
                    }
                case FilterIcon.Salesforce:
                    {
                        return ("./assets/img/icons/logos/salesforce.svg", null);
                    }
                case FilterIcon.XKCD:
                    {
                        return ("./assets/img/icons/logos/xkcd.svg", null);
                    }
                case FilterIcon.HackerNews:
                    {
                        return ("./assets/img/icons/logos/hackernews.svg", null);
                    }
                case FilterIcon.Issues:
                    {
                        return ("./assets/img/icons/issue.svg", null);
                    }
                case FilterIcon.Links:
                    {
                        return ("./assets/img/icons/links.svg", null);
                    }
                case FilterIcon.Calendar:
                    {
                        return ("./assets/img/icons/calendar.svg", null);
                    }
                case FilterIcon.Commands:
                    {
                        return ("./assets/img/icons/command-line.svg", null);
                    }
                case FilterIcon.Contact:
                    {
                        return ("./assets/img/icons/contacts.svg", null);
                    }
                case FilterIcon.Organization:
                    {
                        return ("./assets/img/icons/organizations.svg", null);
                    }
                case FilterIcon.Apps:
                    {
                        return ("./assets/img/icons/apps.svg", null);
                    }
                case FilterIcon.Repositories:
                    {
                        return ("./assets/img/icons/repository.svg", null);
                    }
                case FilterIcon.OpenApps:
                    {
                        return ("./assets/img/icons/app-window.svg", null);
                    }
                // Calculator is the only filter icon drawn from the commands subfolder, which is
                // the folder MapCommandIcon uses for most command art.
                case FilterIcon.Calculator:
                    {
                        return ("./assets/img/icons/commands/calculator.svg", null);
                    }
                case FilterIcon.Clipboard:
                    {
                        return ("./assets/img/icons/clipboard.svg", null);
                    }
                case FilterIcon.Letters:
                    {
                        return ("./assets/img/icons/letters.svg", null);
                    }
                case FilterIcon.DataType:
                    {
                        return ("./assets/img/icons/datatype.svg", null);
                    }
                case FilterIcon.Twitter:
                    {
                        return ("./assets/img/icons/logos/twitter.svg", null);
                    }
                // Notes is served from logos even though it is a generic kind, so moving that file
                // means changing this path.
                case FilterIcon.Notes:
                    {
                        return ("./assets/img/icons/logos/notes.svg", null);
                    }
                case FilterIcon.PCloud:
                    {
                        return ("./assets/img/icons/logos/pcloud.svg", null);
                    }
                case FilterIcon.Evernote:
                    {
                        return ("./assets/img/icons/logos/evernote.svg", null);
                    }
                case FilterIcon.HubSpot:
                    {
                        return ("./assets/img/icons/logos/hubspot.svg", null);
                    }
                case FilterIcon.Spaces:
                    {
                        return ("./assets/img/icons/spaces.svg", null);
                    }
                // ChatGPT maps to the generic ai.svg rather than to a logo, and
                // MapCommandIcon.GetForProvider returns the same file for its ChatGPT provider.
                case FilterIcon.ChatGPT:
                    {
                        return ("./assets/img/icons/ai.svg", null);
                    }
                // Llama sits directly under icons, not under logos.
                case FilterIcon.Llama:
                    {
                        return ("./assets/img/icons/llama.svg", null);
                    }
                // This fallback is icons/missing.svg, which is a different file from the
                // commands/missing.svg that MapCommandIcon returns.
                default:
                    {
                        return ("./assets/img/icons/missing.svg", null);
                    }
            }
        }
    }

    /// <summary>
    /// Holds one string, S. Unlike the command metadata classes, the filter classes carry no
    /// JsonProperty attributes.
    /// </summary>
    public sealed class FilterBySource : IFilterMetadata
    {
        public string S { get; set; }
    }

    /// <summary>
    /// Holds two strings, N and I. Nothing here requires either of them to be set, so both may be
    /// null.
    /// </summary>
    public sealed class FilterByNodeType : IFilterMetadata
    {
        public string N { get; set; }
        public string I { get; set; }
    }

    /// <summary>
    /// Holds a single FilesType value, T; because it is an enum, it takes FilesType's zero value
    /// when left unset.
    /// </summary>
    public sealed class FilterByFileType : IFilterMetadata
    {
        public FilesType T { get; set; }
    }

    /// <summary>
    /// Pairs a UID128, U, with a string, I.
    /// </summary>
    public sealed class FilterByRelatedTo : IFilterMetadata
    {
        public UID128 U { get; set; }
        public string I { get; set; }
    }

    /// <summary>
    /// Combines a TimePeriod with two nullable DateTimeOffset values. F and T can each be null
    /// independently, so code reading this must handle neither, one or both being set.
    /// </summary>
    public sealed class FilterByPeriod : IFilterMetadata
    {
        public TimePeriod P { get; set; }
        public DateTimeOffset? F { get; set; }
        public DateTimeOffset? T { get; set; }
    }
}
