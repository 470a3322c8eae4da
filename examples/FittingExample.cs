/*
 * Reads an audiogram file into a data set in which every measured curve appears twice. For each
 * ear and each listed prescription it creates a calculator, gives it default fitting settings and
 * the data set, and prints the target of every curve type the calculator supports at a 65 dB
 * input. Each calculator is disposed before the next prescription's calculator is created.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Common.TargetCalculator;

namespace Examples
{
    /// <summary>
    /// fitting FILE: FILE has one line per frequency: "Hz left right [bone-left [bone-right]]" in dB HL, "-" for not
    /// measured, "#" starts a comment. Prints per ear the targets of every curve type of every prescription.
    /// </summary>
    public static class FittingExample
    {
        /// <summary>
        /// The order of this array sets the order in which the prescriptions are printed.
        /// </summary>
        private static readonly FittingPrescriptionType[] s_prescriptions =
        {
            FittingPrescriptionType.HalfGain, FittingPrescriptionType.Pogo1, FittingPrescriptionType.Pogo2,
            FittingPrescriptionType.Berger, FittingPrescriptionType.NalNl2, FittingPrescriptionType.Dsl,
        };

        public static int Run(string[] args)
        {
            // args[0] is the command word "fitting", so the path is args[1].
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: examples fitting FILE");
                return 1;
            }
            AudiometryDataSet dataSet = ReadAudiogram(args[1]);
            foreach (Earside earside in new[] { Earside.Left, Earside.Right })
            {
                Console.WriteLine(earside);
                foreach (FittingPrescriptionType prescription in s_prescriptions)
                {
                    using ITargetCalculator calculator = TargetCalculatorFactory.Create(prescription);
                    calculator.Settings = new FittingSettings();
                    calculator.DataSet = dataSet;
                    Console.WriteLine("  " + calculator.Name);
                    foreach (FittingCurveType curveType in calculator.SupportedCurveTypes)
                    {
                        // A calculator may return null for a curve type; that case is printed as
                        // "no target".
                        IList<FittingPoint> target = calculator.CalculateTarget(earside, curveType, 65);
                        // The invariant culture and "0.#" give at most one decimal: 12.34 prints
                        // as "12.3" and 20 as "20".
                        string points = target == null ? "no target" : string.Join(" ", target.Select(p => string.Format(CultureInfo.InvariantCulture, "{0}:{1:0.#}", p.Frequency, p.Value)));
                        Console.WriteLine("    {0,-24} {1}", curveType, points);
                    }
                }
            }
            return 0;
        }

        private static AudiometryDataSet ReadAudiogram(string path)
        {
            var curves = new Dictionary<(Earside, bool), List<AudiometryDataPoint>>();
            foreach (string line in File.ReadAllLines(path))
            {
                // Text after '#' is dropped, and cells are split on spaces, tabs, commas and
                // semicolons, so "1000 20, 25 # note" gives three cells.
                string[] cells = line.Split('#')[0].Split(new[] { ' ', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                // Blank lines, comment lines and lines without both air-conduction levels are
                // skipped.
                if (cells.Length < 3)
                    continue;
                int frequency = int.Parse(cells[0], CultureInfo.InvariantCulture);
                // The bone columns are null when the line has no fourth or fifth cell.
                string[] levels = { cells[1], cells[2], cells.ElementAtOrDefault(3), cells.ElementAtOrDefault(4) };
                for (int i = 0; i < levels.Length; i++)
                {
                    if (levels[i] == null || levels[i] == "-")
                        continue;
                    // The key is (ear, bone): i = 0 gives ((Earside)0, false) for the left air
                    // column, and i = 3 gives ((Earside)1, true) for the right bone column.
                    var key = ((Earside)(i % 2), i >= 2);
                    if (!curves.ContainsKey(key))
                        curves[key] = new List<AudiometryDataPoint>();
                    // A cell that is neither a number nor "-" makes double.Parse throw
                    // FormatException.
                    curves[key].Add(new AudiometryDataPoint(frequency, double.Parse(levels[i], CultureInfo.InvariantCulture), AudStatus.OK));
                }
            }

            // The thresholds serve as corrected (NAL and the plain rules) and as uncorrected monaural ones (DSL).
            var dataSet = new AudiometryDataSet();
            foreach (var ((earside, bone), points) in curves)
            {
                foreach (var (thresholdType, audioMode) in new[] { (ThresholdType.Threshold, AudioMode.Conventional), (ThresholdType.Uncort, AudioMode.Monaural) })
                {
                    // Only bone curves carry transducer data; air-conduction curves leave it null.
                    var curve = new AudiometryCurveData { Earside = earside, ThresholdType = thresholdType, AudioMode = audioMode, TransducerData = bone ? new TransducerData(new BoneTransducer()) : null };
                    foreach (AudiometryDataPoint point in points)
                        curve.Add(point);
                    dataSet.Add(curve);
                }
            }
            return dataSet;
        }

        /// <summary>
        /// A minimal bone transducer with a fixed id and six frequencies; Frequencies returns a new
        /// array on each call.
        /// </summary>
        private class BoneTransducer : ITransducer
        {
            public string Id => "bone";

            public TransducerType Type => TransducerType.Bone;

            public IList<int> Frequencies => new[] { 250, 500, 1000, 2000, 3000, 4000 };
        }
    }
}
