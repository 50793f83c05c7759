/*
 * Shows the nodes returned by an async query inside a search area, building everything only when
 * the deferred component is rendered. An empty query result shows the caller's message, or a
 * default text if none is given. Otherwise every search is limited to the query's UIDs, minus any
 * excluded UIDs, with the node types preset as a facet. With a search box, each search request is
 * set up in the OnSearch callback. Without one, a single fixed request is built and run.
 */
using Mosaik.API;
using Mosaik.Helpers;
using Mosaik.Schema;
using System;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using static H5.Core.dom;
using static Tesserae.UI;

namespace Mosaik.Components;

public class Neighbors : IComponent
{
	private readonly IDefer _deferedRender;

	public Neighbors(Func<Task<UIDResults>> query, string[] targetNodeTypes = null, bool showSearchBox = false, FacetDisplayOptions facetDisplay = FacetDisplayOptions.None, Func<IComponent> noResultsMessage = null, Action<SearchRenderer> renderer = null, Action<FrontEnd.Desktop.SearchBoxComponent> searchBox = null, SortModeEnum defaultSortMode = SortModeEnum.ElasticScore_Desc, UID.UID128[] exclude = null)
	{
		// Defer delays the query and all construction until render time, so creating a Neighbors
		// costs nothing until it is displayed.
		_deferedRender = Defer(async () =>
		{
			var results = await query();
			if (results.UIDs.Length == 0)
				return noResultsMessage?.Invoke() ?? TextBlock(TNT.T.t("No neighbors to show"));

			var renderer2 = UI.SearchArea(true)
				.Renderer(r => renderer?.Invoke(r));

			if (showSearchBox)
			{
				// Captured by the closure so the default sort is applied to the first request
				// only, and later searches keep whatever sort the user picks.
				var firstSearch = true;

				renderer2.OnSearch(sr =>
				{
					if (firstSearch)
					{
						firstSearch = false;
						sr.WithSortMode(defaultSortMode);
					}

					sr.WithTargetUIDs(results.UIDs);

					if (exclude != null && exclude.Any())
						sr.WithExcludeUIDs(exclude);

					if (targetNodeTypes != null && targetNodeTypes.Length > 0)
						sr.SetBeforeTypesFacet(targetNodeTypes);
				})
				.SearchBox(sb => searchBox?.Invoke(sb));

				// Only SingleSelect adds facets; None and any other value show no facets.
				switch (facetDisplay)
				{
					case FacetDisplayOptions.None:
						break;
					case FacetDisplayOptions.SingleSelect:
						renderer2.WithFacets();
						break;
				}

				renderer2.TriggerSearch();
			}
			else
			{
				var sr = new SearchRequest("")
					.WithSortMode(defaultSortMode)
					.WithTargetUIDs(results.UIDs);

				if (exclude != null && exclude.Any())
					sr.WithExcludeUIDs(exclude);

				if (targetNodeTypes != null && targetNodeTypes.Length > 0)
					sr.SetBeforeTypesFacet(targetNodeTypes);

				renderer2
					.NoSearchBox()
					.SearchFor(sr);
			}

			return renderer2.S();
		}).S();
	}

	public HTMLElement Render() => _deferedRender.Render();
}
