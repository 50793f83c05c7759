/*
 * Optionally records a view against a search query, then routes to the node page for the given
 * UID. The view is only recorded when the search query UID looks valid, and the recording is not
 * awaited.
 */
using System;
using Mosaik.API;
using Tesserae;

namespace Mosaik.Views;

public sealed class Redirecter
{
	public static void RecordAndRedirect(string type, UID.UID128 uid, UID.UID128 searchQueryUID)
	{
		if (String.IsNullOrWhiteSpace(type)) throw new ArgumentException("Shouldn't call Redirecter.RecordAndRedirect without a type");
		if (uid == null) throw new ArgumentNullException(nameof(uid));

		if (UID.UID128.LooksValid(searchQueryUID))
		{
			Search.RecordView(uid, searchQueryUID).FireAndForget();
		}

		Router.Replace($"#/node/{uid}");
		// Runs route matching right away on the route just set.
		Router.ForceMatchCurrent();
	}
}
