/*
 * Chooses an example by the first argument and returns its exit code, or prints usage and returns
 * 1.
 */
using System;

namespace Examples
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // With no arguments the null selects the default branch.
            switch (args.Length > 0 ? args[0] : null)
            {
                case "fitting": return FittingExample.Run(args);
                case "nl3": return Nl3Example.Run(args);
                case "audiometer": return AudiometerExample.Run(args);
                default:
                    Console.Error.WriteLine("usage: examples (fitting FILE | nl3 DATE-OF-BIRTH FILE | audiometer ...)");
                    return 1;
            }
        }
    }
}
