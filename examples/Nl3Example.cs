/*
 * Reads a date of birth and a file of frequency and dB HL pairs, then prints the client's age, the
 * predicted RECD and REUG tables, and the thresholds converted to insert-earphone and sound-field
 * values in dB HL and dB SPL.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BRALAZA;

namespace Examples
{
    /// <summary>nl3 DATE-OF-BIRTH FILE: FILE has one "frequency dBHL" pair per line.</summary>
    public static class Nl3Example
    {
        public static int Run(string[] args)
        {
            // args[0] is the command word "nl3".
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: examples nl3 DATE-OF-BIRTH FILE");
                return 1;
            }
            // The date is parsed with the invariant culture, so a value such as "2015-03-20" is
            // read the same on any system.
            User user = new User(DateTime.Parse(args[1], CultureInfo.InvariantCulture));
            // Blank lines are dropped and lines are split on any whitespace; only the first two
            // numbers of a row are used, and a row with a single value throws
            // IndexOutOfRangeException below.
            double[][] rows = File.ReadAllLines(args[2]).Where(l => l.Trim().Length > 0)
                .Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                    .Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();
            double[] freq = rows.Select(r => r[0]).ToArray();
            double[] hl = rows.Select(r => r[1]).ToArray();

            Console.WriteLine($"Client: {user.AgeYears} y {user.AgeMonths} m ({user.AgeGroup})");
            PredictedRECD recd = new PredictedRECD(user);
            PredictedREUG reug = new PredictedREUG(user);
            // A "Hz" row is printed before each group so the values line up with their
            // frequencies.
            Print("Hz", recd.RECDFrequencies);
            Print("Predicted RECD", recd.RECDValues);
            Print("Predicted REUG", reug.REUGValues);
            AudiometricThresholds insert = NL3Convert.InsertEarphoneThresholdsHL(freq, hl, user);
            Print("Hz", insert.ACFreq);
            Print("Insert earphone dB HL (client RECD)", insert.ACHL);
            Print("Insert earphone dB SPL (REDD)", NL3Convert.InsertEarphoneThresholdsSPL(freq, hl).ACHL);
            Print("Sound field dB HL (client REUR)", NL3Convert.LoudspeakerThresholdsHL(freq, hl, user).ACHL);
            Print("Sound field dB SPL", NL3Convert.LoudspeakerThresholdsSPL(freq, hl, user).ACHL);
            return 0;
        }

        private static void Print(string name, double[] values)
        {
            Console.WriteLine(name + ":");
            // Each value is printed with one decimal in the invariant culture, for example 12.0.
            Console.WriteLine("  " + string.Join(" ", values.Select(v => v.ToString("F1", CultureInfo.InvariantCulture))));
        }
    }
}
