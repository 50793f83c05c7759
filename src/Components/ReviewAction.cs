/*
 * Defines keyboard-driven review actions that a reviewer applies to arrays of items. Each action
 * runs through an async handler that receives the selected items and reports success as a boolean.
 * SkipAction's handler succeeds without doing anything. MultiOptionsReviewAction first records a
 * chosen option per item through a rendered picker, then its handler groups items by that choice
 * and passes each group on with its option id.
 */
using H5;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;

namespace Mosaik.Components
{
    /// <summary>
    /// Holds display metadata and the handler for one review action; Key and Description stay
    /// settable after construction.
    /// </summary>
    public class ReviewAction<T> where T : IReviewItem
    {
        public ReviewAction(string name, string icon, string color, string key, string description, Func<T[], Task<bool>> asyncHandler)
        {
            Name = name;
            Icon = icon;
            Color = color;
            Key = key;
            Description = description;
            AsyncHandler = asyncHandler;
        }

        /// <summary>
        /// The setter is protected so subclasses can replace the handler after base construction,
        /// as MultiOptionsReviewAction does.
        /// </summary>
        public Func<T[], Task<bool>> AsyncHandler { get; protected set; }
        public string Name { get; }
        public string Icon { get; }
        public string Color { get; }
        public string Key { get; set; }
        public string Description { get; set; }
    }

    public class SkipAction<T> : ReviewAction<T> where T : IReviewItem
    {
        /// <summary>
        /// The handler ignores the items and always resolves to true. A null description is
        /// replaced with a translated default after the base constructor runs.
        /// </summary>
        public SkipAction(string name = "Skip", string icon = "fal fa-forward", string color = "#cecece", string key = "s", string description = null) : base(name, icon, color, key, description: description, async _ => { return true; })
        {            
            if (description == null)
            {
                Description = TNT.T.t("Skip the current item");
            }
            
        }
    }

    public class MultiOptionsReviewAction<T, TId> : ReviewAction<T>, IMultiOptionsAction<T> where T : IReviewItem
    {
        private readonly MultiOptionsAction<TId>[] _options;
        private readonly string _title;
        private readonly Func<T[], TId, Task<bool>> _OriginalAsyncHandler;
        /// <summary>
        /// The base gets a null handler because ApplyAsync is an instance method and is assigned
        /// once the constructor body runs.
        /// </summary>
        public MultiOptionsReviewAction(string name, string icon, string color, string key, string description, Func<T[], TId, Task<bool>> asyncHandler, MultiOptionsAction<TId>[] options) : base(name, icon, color, key, description, null)
        {
            _options = options;            
            _OriginalAsyncHandler = asyncHandler;
            AsyncHandler = ApplyAsync;
            _title = name;
        }

        /// <summary>
        /// Records the latest option id picked for each item; picking again for the same item
        /// overwrites it, and entries are never removed here.
        /// </summary>
        public Dictionary<T, TId> ChoosenOptions { get; } = new Dictionary<T, TId>();

        public MultiOptionsAction<TId>[] Options => _options;
        public string Title => _title;

        private async Task<bool> ApplyAsync(T[] items)
        {
            // Items without a recorded choice are dropped. The rest are grouped by option id, so
            // items a and c with id 2 and item b with id 5 give two handler calls: ([a, c], 2) and
            // ([b], 5).
            var groups = items.Where(i => ChoosenOptions.ContainsKey(i)).Select(i => (i, ChoosenOptions[i])).GroupBy(i => i.Item2);
            bool result = true;
            foreach (var group in groups)
            {
                // Stops at the first group whose handler returns false; later groups are not
                // processed. With no chosen items, no call is made and the result is true.
                result = result && (await _OriginalAsyncHandler(group.Select(i => i.i).ToArray(), group.Key));
                if (!result)
                {
                    break;
                }
            }
            return result;
        }

        public IComponent RenderOptions(T item, Action onAccept, Action onCancel)
        {
            var options = _options.Select((o, i) =>
            {
                // Each button is labelled with its 1-based position, matching the number the text
                // box accepts.
                return Tesserae.UI.Button($"[{i + 1}] {o.Name}").Ellipsis().WS().Height(32.px()).TextLeft().SemiBold().OnClick(() =>
                {
                    ChoosenOptions[item] = o.Id;
                    onAccept();
                });
            }).ToArray();
            // Enter picks by number and Escape cancels. Digit keys pass through and every other
            // key is stopped, so only digits can be typed.
            var tb = Tesserae.UI.TextBox("").WS().P(8).SetPlaceholder(TNT.T.t("Type number and press [Enter] to choose, or press [Esc] to close")).Focus().OnKeyPress((tb, k) =>
             {
                 if (k.key == "Enter")
                 {
                     // Accepts 1 to options.Length; with 3 options, "3" selects _options[2], while
                     // "0", "4" or empty text is rejected.
                     if (int.TryParse(tb.Text, out int number) && number > 0 && number <= options.Length)
                     {
                         var option = _options[number - 1];
                         ChoosenOptions[item] = option.Id;
                         onAccept();
                     }
                     else
                     {
                         tb.Text = TNT.T.t("Invalid item");
                         // The error text is shown briefly and cleared after 1000 ms so the user
                         // can type again.
                         H5.Core.dom.window.setTimeout(delayed => tb.Text = "", 1000);

                     }
                 }
                 else if (k.key == "Escape")
                 {
                     onCancel();
                 }
                 else if (k.key == "0" ||
                     k.key == "1" ||
                     k.key == "2" ||
                     k.key == "3" ||
                     k.key == "4" ||
                     k.key == "5" ||
                     k.key == "6" ||
                     k.key == "7" ||
                     k.key == "8" ||
                     k.key == "9")
                 {
                     //It's okay
                 }
                 else
                 {
                     Tesserae.UI.StopEvent(k);
                 }

             });
            return Tesserae.UI.VStack().Children(options.Concat(new IComponent[] { tb }).ToArray()).S().ScrollY();

        }
        public UnitSize EstimateHeight()
        {
            //Lets convert the height to approx items heights, so we only use the required space
            var innerHeight = H5.Core.dom.window.innerHeight;
            // Window height minus a 200px allowance, divided by a 48px estimate per option; a
            // 1000px window fits about 16 options.
            var maxItemsApprox = (innerHeight - 200) / 48;
            if (_options.Length > maxItemsApprox)
            {
                // Too many options to fit, so the height is capped at 80% of the viewport and the
                // list scrolls.
                return 80.vh();
            }

            // For example, 5 options give 5 * 48 + 200 = 440px.
            return (_options.Length * 48 + 200).px();
        }
    }
    public class MultiOptionsAction<T>
    {
        public MultiOptionsAction(string name, T id)
        {
            Name = name;
            Id = id;
        }

        public string Name { get; set; }
        public T Id { get; set; }

    }
}
