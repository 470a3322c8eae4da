using System;

namespace Examples
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : null)
            {
                default:
                    Console.Error.WriteLine("usage: examples (fitting FILE | nl3 DATE-OF-BIRTH FILE | audiometer ...)");
                    return 1;
            }
        }
    }
}
