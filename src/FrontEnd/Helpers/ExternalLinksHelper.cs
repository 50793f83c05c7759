/*
 * Turns a URL string into a display name plus either an icon CSS class string or a UIcons value,
 * for showing external links. Substring checks run in a fixed order and the first match wins. Any
 * other non-blank input gets a scheme if it lacks one and is labelled with its host and a globe
 * icon.
 */
using System;
using Tesserae;
using TNT;

namespace Mosaik.FrontEnd.Helpers
{
    /// <summary>
    /// Helper class that processes urls extracting their name, and display icon. This methods modifies the string.
    /// </summary>
    public static class ExternalLinksHelper
    {
        public static bool TryMatchUrl(ref string url, out string? displayName, out string? iconStr, out UIcons? icon)
        {
            if (url.Contains("slack.com"))
            {
                displayName = T.t("Slack");
                iconStr = "fab fa-slack";
                icon = null;

                return true;
            }

            if (url.Contains("twitter.com"))
            {
                displayName = T.t("Twitter");
                iconStr = "fab fa-twitter";
                icon = null;

                return true;
            }

            if (url.Contains("google.com"))
            {
                displayName = T.t("Google");
                iconStr = "fab fa-google";
                icon = null;

                return true;
            }

            if (url.Contains("outlook."))
            {
                displayName = T.t("Outlook");
                iconStr = "fab fa-microsoft";
                icon = null;
                return true;
            }

            if (string.IsNullOrWhiteSpace(url) is false)
            {
                // The URL constructor rejects a string with no scheme and no base, so https is
                // assumed for inputs like "example.org/a".
                url = url.Contains("://") ? url : $"https://{url}";
                var uriHost = new H5.Core.dom.URL(url).host;
                // host keeps any port, for example "example.org:8080".
                displayName = uriHost ?? "";
                iconStr = null;
                icon = UIcons.Globe;
                return true;
            }

            displayName = null;
            iconStr = null;
            icon = null;

            return false;
        }
    }
}
