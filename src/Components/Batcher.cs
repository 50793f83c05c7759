/*
 * Runs an async action over an array in consecutive slices, showing the share of items done in a
 * progress modal that is hidden after the last slice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using TNT;

namespace Mosaik.Components
{
    public static class Batcher
    {
		public static async Task DoAsync<T>(T[] items, Func<T[], Task> action, int batchSize = 100, string message = null, string title = "")
        {
			var pm = UI.ProgressModal().Message(message ?? "Processing, please wait...".t()).Title(title);
			pm.Show();
			pm.ProgressIndeterminated();
			var batch = new List<T>();
			var count = 0;

			foreach (var item in items)
			{
                batch.Add(item);
                // Flushes once the batch reaches batchSize, so each call gets at most batchSize
                // items; with 250 items and size 100 that is 100, 100, 50.
                if (batch.Count >= batchSize)
                {
					await PerformBatch();
				}
			}

			await PerformBatch();

			pm.Hide();

			// Does nothing on an empty batch, so an empty array or an exact multiple of batchSize
			// makes the final call a no-op.
			async Task PerformBatch()
            {
				if (batch.Any())
				{
					await action(batch.ToArray());
					count += batch.Count;
					// A percentage of all items: after the first 100 of 250 it is 40.
					pm.Progress(100f * count / items.Length);
					batch.Clear();
				}
			}
		}
    }
}
