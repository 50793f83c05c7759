/*
 * Shows the Feeds space: a header with a command that opens the RSS feed configuration dialog, and
 * a search area limited to content gathered by RSS connectors. The search area is built only after
 * the list of spaces has loaded.
 */
using System;
using System.Linq;
using H5;
using static H5.Core.dom;
using Mosaik.Components;
using Mosaik.FrontEnd;
using Mosaik.Helpers;
using Mosaik.Schema;
using Tesserae;
using TNT;
using UID;
using static Mosaik.UI;
using static Mosaik.Views.SpaceView;
using static Tesserae.SectionStackExtensions;

namespace Mosaik.Views
{
    public class FeedsView : IComponent
    {
        private readonly IComponent _content;

        public FeedsView()
        {
            _content = Section(HubStack(
                T.t("Feeds"), 
                "#/spaces/feeds", 
                "#/", 
                null, 
                new IComponent[] { SpaceCommandIcon(UIcons.Rss, null,  T.t("Manage Feeds"), () => new ConfigRssFeedModal().Show() ) }
            ),
                Defer(
                    SpacesView.Spaces,
                    spaces =>
                    {

                        // Keeps only connector tasks of type "RssTask" and collects their root
                        // folder UIDs; the array is built once and reused for every search.
                        UID128[] rootFolders = spaces
                            .Select(kv => kv.Value as UserDataConnectorTask)
                            .Where(m => m != null)
                            .Where(m => m.TaskTypeName == "RssTask")
                            .Select(m => m.RootFolderUID)
                            .ToArray();

                        return SearchArea(true)
                            .SearchBox(sb => sb.Placeholder(T.t("Search your feeds...")))
                            .WithFacets()
                            .OnSearch(sr =>
                            {
                                // Each search is limited to items related to those folders, with
                                // the type facet set for _WebPage.
                                sr.SetRelatedFacet("_Folder", rootFolders);
                                sr.SetBeforeTypesFacet("_WebPage");
                            })
                            .S()
                            .AsTask();
                    }
                ).S()
            );
        }

        public HTMLElement Render() => _content.Render();
    }
}
