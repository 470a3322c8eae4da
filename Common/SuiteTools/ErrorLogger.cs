/*
 * Appends timestamped error entries to log.txt in the configured data folder. It falls back to the
 * program's base folder when no configuration is registered or its data path is null.
 */
using System;
using System.IO;
using Common.Interfaces.Configuration;
using Seldavex.MvvmTools.Services;

namespace Common.SuiteTools
{
    /// <summary>Appends errors to log.txt in the data folder.</summary>
    public static class ErrorLogger
    {
        private static readonly object s_lock = new object();

        public static void Log(string source, Exception e, string data = null)
        {
            string folder = SeldavexServiceProvider.ResolveOrDefault<IConfiguration>()?.DataPath ?? AppContext.BaseDirectory;
            // Each entry holds a round-trip timestamp, the source and the exception text, then any
            // extra data on its own line, and ends with a newline.
            string entry = $"{DateTime.Now:O} {source}: {e}{(data == null ? null : Environment.NewLine + data)}{Environment.NewLine}";
            // Serializes the folder creation and the append, so concurrent calls in this process
            // do not interleave their entries.
            lock (s_lock)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "log.txt"), entry);
            }
        }
    }
}
