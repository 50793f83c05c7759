using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;

namespace Mosaik.API
{
    /// <summary>The workspace's interface settings, its admin options and the user's tips.</summary>
    public static class UI
    {
        public sealed class Option
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }

        /// <summary>The admin options of the interface as name/value pairs.</summary>
        public sealed class Options
        {
            public List<Option> Items { get; set; } = new List<Option>();
            public bool TryGet(string name, out Option option)
            {
                option = Items?.FirstOrDefault(o => o.Name == name);
                return option is object;
            }
        }

        public static Task<FrontEndSettings> GetSettings() => REQ.New("ui", "settings").GetAsync<FrontEndSettings>();
        public static Task<Options> GetOptions() => REQ.New("ui", "options").GetAsync<Options>();
        public static Task SaveOptions(Options options) => REQ.New("ui", "options").WithBody(options).PostAsync();

        public static async Task<UserTips[]> GetUserTipsToDisplay() => await REQ.New("ui", "tips").WithoutProgressBar().GetAsync<UserTips[]>() ?? new UserTips[0];
        public static Task MarkUserTipAsViewed(UserTips tip) => REQ.New("ui", "tips", tip.ToString()).WithoutProgressBar().PostAsync();
    }
}
