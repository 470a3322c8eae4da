/*
 * Static access to services registered in the service provider. Configuration and settings go
 * through the provider's plain Resolve. The dialog service is looked up with a default, so it may
 * be absent; in that case error, warning and question messages go to the error log instead, and
 * questions are answered no. The class also GZip-compresses and decompresses byte arrays.
 */
using System;
using System.IO;
using System.IO.Compression;
using Common.Interfaces.Configuration;
using Common.Interfaces.Dialogs;
using Seldavex.MvvmTools.Services;

namespace Common.SuiteTools
{
    /// <summary>The suite's shared services: configuration, settings, dialogs and data compression.</summary>
    public static class SuiteProps
    {
        public static IConfiguration Configuration => Resolve<IConfiguration>();

        /// <summary>
        /// Resolved again on every access, so the message methods look it up twice per call; it is
        /// null when no dialog service is registered.
        /// </summary>
        public static IDialogService Dialog => SeldavexServiceProvider.ResolveOrDefault<IDialogService>();

        public static T Resolve<T>() where T : class
        {
            return SeldavexServiceProvider.Resolve<T>();
        }

        public static T GetSetting<T>() where T : class, new()
        {
            return Configuration.SettingsManager.GetSetting<T>();
        }

        public static void ErrorMessageBox(string message)
        {
            if (Dialog == null)
                ErrorLogger.Log(nameof(ErrorMessageBox), new InvalidOperationException(message));
            else
                Dialog.ErrorMessageBox(message);
        }

        public static void WarningMessageBox(string message)
        {
            if (Dialog == null)
                ErrorLogger.Log(nameof(WarningMessageBox), new InvalidOperationException(message));
            else
                Dialog.WarningMessageBox(message);
        }

        /// <returns>true for yes; without a dialog service the question is logged and answered no</returns>
        public static bool QuestionMessageBox(string message)
        {
            if (Dialog != null)
                return Dialog.QuestionMessageBox(message);
            ErrorLogger.Log(nameof(QuestionMessageBox), new InvalidOperationException(message));
            return false;
        }

        /// <summary>
        /// The GZip stream must be disposed before ToArray is called, so that its final block and
        /// trailer are written into the buffer.
        /// </summary>
        public static byte[] CompressData(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var zip = new GZipStream(output, CompressionLevel.Optimal))
                    zip.Write(data, 0, data.Length);
                return output.ToArray();
            }
        }

        public static byte[] DecompressData(byte[] data)
        {
            // Reads the whole GZip stream into memory. Input that is not GZip data makes the read
            // throw.
            using (var zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                zip.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
