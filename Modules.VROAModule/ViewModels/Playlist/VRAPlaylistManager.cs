using System.Collections.Generic;
using System.IO;
using System.Linq;
using Seldavex.MvvmTools.Services;
using Common.Interfaces.Configuration;

namespace Modules.VROAModule.ViewModels.Playlist
{
    /// <summary>The reward clips: the files of the folder VRA/Rewards in the data folder, played in turn.</summary>
    public static class VRAPlaylistManager
    {
        private static List<string> s_items = new List<string>();
        private static int s_next;

        public static void Load()
        {
            string folder = Path.Combine(SeldavexServiceProvider.ResolveOrDefault<IConfiguration>()?.DataPath ?? string.Empty, "VRA", "Rewards");
            s_items = Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(f => f).ToList() : new List<string>();
            s_next = 0;
        }

        /// <returns>the next clip, or null when there is none</returns>
        public static string Next()
        {
            if (s_items.Count == 0)
                return null;
            string item = s_items[s_next % s_items.Count];
            s_next = (s_next + 1) % s_items.Count;
            return item;
        }
    }
}
