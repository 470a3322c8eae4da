/*
 * Runs a small fully connected network that predicts a gain per frequency from nine hearing
 * thresholds and an input level. The static constructor loads six weight and bias matrices per
 * module key from embedded resources into shared dictionaries. Each instance picks one key from
 * its module and language, then copies those matrices into row arrays and bias vectors. Inference
 * scales the inputs and runs two ReLU layers and a ReLU output layer using SIMD dot products. It
 * then scales the output by 75, adds 0.75 of the ABGStd values, optionally adds a binaural term,
 * and clamps at zero.
 */
using System;
using System.Linq;
using System.Resources;
using System.Collections.Generic;
using System.Reflection;
using System.Numerics;

namespace BRALAZA
{
    internal sealed class NeuralNetwork
    {
        /// <summary>
        /// Each dictionary maps a key ("Core", "CIN", "MHL", or one of these plus "Tonal") to one
        /// matrix. The six are filled together by the static constructor, are not written
        /// afterwards, and are shared by every instance.
        /// </summary>
        private static readonly Dictionary<string, double[,]> inputWeightsAll = new Dictionary<string, double[,]>();
        private static readonly Dictionary<string, double[,]> inputBiasAll = new Dictionary<string, double[,]>();
        private static readonly Dictionary<string, double[,]> hiddenWeightsAll = new Dictionary<string, double[,]>();
        private static readonly Dictionary<string, double[,]> hiddenBiasAll = new Dictionary<string, double[,]>();
        private static readonly Dictionary<string, double[,]> outputWeightsAll = new Dictionary<string, double[,]>();
        private static readonly Dictionary<string, double[,]> outputBiasAll = new Dictionary<string, double[,]>();

        static NeuralNetwork()
        {
            // Enum.GetValues returns members sorted by value, so Last() is the largest and the
            // loop covers every integer from 0 up to it; integers without a named member fall to
            // the Core key.
            int numOptions = (int)Enum.GetValues(typeof(NL3Module)).Cast<NL3Module>().Last() + 1;

            for (int j = 0; j < numOptions; j++)
            {
                string moduleName;
                NL3Module moduleType = (NL3Module)j;
                if (moduleType == NL3Module.ComfortInNoise)
                {
                    moduleName = "CIN";
                }
                else if (moduleType == NL3Module.MinimalHearingLoss)
                {
                    moduleName = "MHL";
                }
                else
                {
                    moduleName = "Core";
                }

                ResourceManager resourceManager = new ResourceManager("BRALAZA.Resources", typeof(Utils).Assembly);
                // Each module key is tried plain and with the Tonal suffix; several modules map to
                // Core, and the indexer assignments below overwrite a repeated key instead of
                // throwing as Add would.
                foreach (string keyModuleName in new[] { moduleName, moduleName + "Tonal"})
                {
                    // Lookups use the invariant culture, so the neutral resources are read
                    // whatever the current UI culture is.
                    object inputWeightsBytes = resourceManager.GetObject("inputWeights" + keyModuleName, System.Globalization.CultureInfo.InvariantCulture);
                    object inputBiasBytes = resourceManager.GetObject("inputBias" + keyModuleName, System.Globalization.CultureInfo.InvariantCulture);
                    object hiddenWeightsBytes = resourceManager.GetObject("hiddenWeights" + keyModuleName, System.Globalization.CultureInfo.InvariantCulture);
                    object hiddenBiasBytes = resourceManager.GetObject("hiddenBias" + keyModuleName, System.Globalization.CultureInfo.InvariantCulture);
                    object outputWeightsBytes = resourceManager.GetObject("outputWeights" + keyModuleName, System.Globalization.CultureInfo.InvariantCulture);
                    object outputBiasBytes = resourceManager.GetObject("outputBias" + keyModuleName, System.Globalization.CultureInfo.InvariantCulture);

                    // A key is stored only when all six resources exist as byte arrays; if any one
                    // is absent, none of that key's matrices are stored, and constructing a
                    // network for that key then throws KeyNotFoundException.
                    if (
                        inputWeightsBytes is byte[] inputWeightsByteArray &&
                        inputBiasBytes is byte[] inputBiasByteArray &&
                        hiddenWeightsBytes is byte[] hiddenWeightsByteArray &&
                        hiddenBiasBytes is byte[] hiddenBiasByteArray &&
                        outputWeightsBytes is byte[] outputWeightsByteArray &&
                        outputBiasBytes is byte[] outputBiasByteArray)
                    {
                        // Each blob starts with two doubles giving rows and columns, followed by
                        // the values column by column (see
                        // Utils.ReadMultidimensionalArrayFromStream).
                        inputWeightsAll[keyModuleName] = Utils.ReadMultidimensionalArrayFromBytes(inputWeightsByteArray);
                        inputBiasAll[keyModuleName] = Utils.ReadMultidimensionalArrayFromBytes(inputBiasByteArray);
                        hiddenWeightsAll[keyModuleName] = Utils.ReadMultidimensionalArrayFromBytes(hiddenWeightsByteArray);
                        hiddenBiasAll[keyModuleName] = Utils.ReadMultidimensionalArrayFromBytes(hiddenBiasByteArray);
                        outputWeightsAll[keyModuleName] = Utils.ReadMultidimensionalArrayFromBytes(outputWeightsByteArray);
                        outputBiasAll[keyModuleName] = Utils.ReadMultidimensionalArrayFromBytes(outputBiasByteArray);
                    }
                }
            }
        }

        /// <summary>
        /// These are the same array objects held in the static dictionaries, not copies, so every
        /// instance using this key shares them.
        /// </summary>
        private readonly double[,] inputWeights;
        private readonly double[,] inputBias;
        private readonly double[,] hiddenWeights;
        private readonly double[,] hiddenBias;
        private readonly double[,] outputWeights;
        private readonly double[,] outputBias;

        // Pre-computed flat row arrays for manual SIMD dot product (avoid IL marshaling)
        private readonly double[][] inputWeightsRows;
        /// <summary>
        /// Row r of each matrix as its own array, because Vector&lt;double&gt; can load from a
        /// one-dimensional array but not from a double[,].
        /// </summary>
        private readonly double[][] hiddenWeightsRows;
        private readonly double[][] outputWeightsRows;
        /// <summary>
        /// Column 0 of each bias matrix; any further columns are ignored.
        /// </summary>
        private readonly double[] inputBiasVec;
        private readonly double[] hiddenBiasVec;
        private readonly double[] outputBiasVec;

        /// <summary>
        /// Read only in Inference, to decide whether the ComfortInNoise reduction applies.
        /// </summary>
        private readonly NL3Module module;

        internal NeuralNetwork(NL3Module module, CompressionSpeed compressionSpeed, Language language)
        {
            this.module = module;
            // The default Core covers any module other than the three named below.
            string moduleName = "Core";
            if (module == NL3Module.BRALAZA)
            {
                moduleName = "Core";
            }
            else if (module == NL3Module.ComfortInNoise)
            {
                moduleName = "CIN";
            }
            else if (module == NL3Module.MinimalHearingLoss)
            {
                moduleName = "MHL";
            }

            // For example, ComfortInNoise with Language.Tonal gives the key "CINTonal".
            if (language == Language.Tonal)
            {
                moduleName += "Tonal";
            }

            // Set weights and bias
            inputWeights = inputWeightsAll[moduleName];
            inputBias = inputBiasAll[moduleName];
            hiddenWeights = hiddenWeightsAll[moduleName];
            hiddenBias = hiddenBiasAll[moduleName];
            outputWeights = outputWeightsAll[moduleName];
            outputBias = outputBiasAll[moduleName];

            // Pre-compute flat double[] rows and bias vectors for SIMD dot product
            int rows, cols;
            double[] rowData;

            // A matrix with H rows and C columns becomes H arrays of length C. DotSimd reads as
            // many entries as the input vector holds, so the input layer needs C of at least 10,
            // and each later layer needs C of at least the previous layer's row count.
            rows = inputWeights.GetLength(0);
            cols = inputWeights.GetLength(1);
            inputWeightsRows = new double[rows][];
            for (int r = 0; r < rows; r++)
            {
                rowData = new double[cols];
                for (int c = 0; c < cols; c++)
                    rowData[c] = inputWeights[r, c];
                inputWeightsRows[r] = rowData;
            }

            rows = hiddenWeights.GetLength(0);
            cols = hiddenWeights.GetLength(1);
            hiddenWeightsRows = new double[rows][];
            for (int r = 0; r < rows; r++)
            {
                rowData = new double[cols];
                for (int c = 0; c < cols; c++)
                    rowData[c] = hiddenWeights[r, c];
                hiddenWeightsRows[r] = rowData;
            }

            rows = outputWeights.GetLength(0);
            cols = outputWeights.GetLength(1);
            outputWeightsRows = new double[rows][];
            for (int r = 0; r < rows; r++)
            {
                rowData = new double[cols];
                for (int c = 0; c < cols; c++)
                    rowData[c] = outputWeights[r, c];
                outputWeightsRows[r] = rowData;
            }

            // Bias vectors (extract column 0)
            int biasLen;
            biasLen = inputBias.GetLength(0);
            inputBiasVec = new double[biasLen];
            for (int i = 0; i < biasLen; i++)
                inputBiasVec[i] = inputBias[i, 0];

            biasLen = hiddenBias.GetLength(0);
            hiddenBiasVec = new double[biasLen];
            for (int i = 0; i < biasLen; i++)
                hiddenBiasVec[i] = hiddenBias[i, 0];

            biasLen = outputBias.GetLength(0);
            outputBiasVec = new double[biasLen];
            for (int i = 0; i < biasLen; i++)
                outputBiasVec[i] = outputBias[i, 0];
        }

        /// <param name="dbSPL">Overall Level of Input Signal</param>
        /// <param name="audiometricThresholds">HL and ABG (audiometric) </param>
        /// <param name="audiometricThresholdsOther">HL and ABG (audiometric thresholds) for the far ear (used to calculate binaural factor). If not passed, no binaural adjustment.</param>
        /// <param name="fittingType">Fitting type for the adjustment (see CalculateBinauralAdjustment)</param>
        /// <param name="binauralAdjustment">Whether to apply the binaural adjustment</param>
        /// <returns>Predicted gain per frequency</returns>
        internal double[] Inference(double dbSPL, AudiometricThresholds audiometricThresholds, AudiometricThresholds audiometricThresholdsOther, FittingType fittingType, bool binauralAdjustment = true)
        {
            // Nine thresholds are divided by 120 and the level by 100, e.g. 60 gives 0.5 and 65 dB
            // SPL gives 0.65; HStd must have at least nine entries.
            double[] input = new double[10];
            double[] innerRep;
            double[] outputRep;
            double[] pGain;
            double[] result;
            // Because this is true, each layer stores raw sums and ReLU is applied to the whole
            // layer in one ReluSimd pass; the internalActivation branches are then not taken.
            bool useReluInternal = true;

            for (int i = 0; i < 9; i++)
            {
                input[i] = audiometricThresholds.HStd[i] / 120;
            }
            input[9] = dbSPL / 100;

            // First layer: one unit per input weight row, computed as row·input plus bias.
            innerRep = new double[inputWeightsRows.Length];
            for (int i = 0; i < inputWeightsRows.Length; i++)
            {
                double z = DotSimd(inputWeightsRows[i], input) + inputBiasVec[i];
                if (useReluInternal)
                {
                    innerRep[i] = z;
                }
                else
                {
                    innerRep[i] = internalActivation(z);
                }
            }

            if (useReluInternal)
            {
                ReluSimd(innerRep);
            }

            // The second layer takes the first layer's ReLU output as its input vector.
            outputRep = new double[hiddenWeightsRows.Length];
            for (int i = 0; i < hiddenWeightsRows.Length; i++)
            {
                double z = DotSimd(hiddenWeightsRows[i], innerRep) + hiddenBiasVec[i];
                if (useReluInternal)
                {
                    outputRep[i] = z;
                }
                else
                {
                    outputRep[i] = internalActivation(z);
                }
            }

            if (useReluInternal)
            {
                ReluSimd(outputRep);
            }
            
            // Output layer, one value per output row, also clamped at zero by ReLU.
            double[] interpTensor = new double[outputWeightsRows.Length];
            for (int i = 0; i < outputWeightsRows.Length; i++)
            {
                interpTensor[i] = DotSimd(outputWeightsRows[i], outputRep) + outputBiasVec[i];
            }
            ReluSimd(interpTensor);
            
            // Base term per frequency at 0.75 of ABGStd, e.g. an ABGStd of 20 gives 15.
            pGain = new double[9];
            if (module == NL3Module.ComfortInNoise)
            {
                // For ComfortInNoise the same reduction is subtracted at every frequency and the
                // result clamped, e.g. ABGStd 20 with a reduction of 20 gives max(0, 15 - 20) = 0.
                double cinMixedLossReduction = CINMixedLoss.CalcCINMixedLossReduction(audiometricThresholds, dbSPL);
                for (int i = 0; i < 9; i++)
                {
                    pGain[i] = Math.Max(0, 0.75 * audiometricThresholds.ABGStd[i] - cinMixedLossReduction);
                }
            }
            else  // IXRETEC-NL3 and MHL
            {
                for (int i = 0; i < 9; i++)
                {
                    pGain[i] = 0.75 * audiometricThresholds.ABGStd[i];
                }
            }

            // The output layer must have at most nine rows because pGain holds nine entries.
            // Example: an output of 0.4 times 75 is 30, plus a pGain of 15 gives 45.
            result = new double[outputWeights.GetLength(0)];
            for (int i = 0; i < outputWeights.GetLength(0); i++)
            {
                result[i] = Math.Max(0, interpTensor[i] * 75) + pGain[i];
                // The non-short-circuit & evaluates both operands, but a null other ear only leads
                // to the else branch, so ACHLStd is never read from null.
                if (audiometricThresholdsOther != null & binauralAdjustment)
                {
                    double beta;
                    // Compares this ear's HStd with the other ear's ACHLStd. Per Utils, at 65 dB
                    // SPL k is 4, and a 10 dB difference gives kappa 0.8, so beta is +1.6 for
                    // Unilateral and -1.6 for any other fitting type.
                    beta = Utils.CalculateBinauralAdjustment(fittingType, audiometricThresholds.HStd[i], audiometricThresholdsOther.ACHLStd[i], dbSPL);
                    result[i] = Math.Max(0, result[i] + beta);
                }
                else
                {
                    // The clamp matters outside ComfortInNoise when a negative ABGStd makes pGain
                    // negative.
                    result[i] = Math.Max(0, result[i]);
                }
            }

            // Do the rest of the calculations in Main interface
            return result;
        }

        private static double tansig(double input)
        {
            // Equal to tanh(input), ranging from -1 to 1; an input of 0 gives 0.
            return 2 / (1 + Math.Exp(-2 * input)) - 1;
        }

        private static double relu(double input)
        {
            return Math.Max(0, input);
        }

        private static double internalActivation(double input)
        {
            // Applied element by element only when useReluInternal is false in Inference.
            return relu(input);
        }

        private static double outputActivation(double input)
        {
            return relu(input);
        }

        // ReSharper disable once InconsistentNaming
        internal double[,] InputWeights { get => inputWeights; }
        // ReSharper disable once InconsistentNaming
        internal double[,] InputBias { get => inputBias; }
        // ReSharper disable once InconsistentNaming
        internal double[,] HiddenWeights { get => hiddenWeights; }
        // ReSharper disable once InconsistentNaming
        internal double[,] HiddenBias { get => hiddenBias; }
        // ReSharper disable once InconsistentNaming
        internal double[,] OutputWeights { get => outputWeights; }
        // ReSharper disable once InconsistentNaming
        internal double[,] OutputBias { get => outputBias; }

        // -- SIMD-accelerated operations (avoids IL marshaling overhead of System.Numerics.Matrix) --

        /// <summary>Fast dot product using platform SIMD via System.Numerics.Vector&lt;double&gt;.</summary>
        private static double DotSimd(double[] row, double[] x)
        {
            // n comes from x, so row must be at least as long as x; any entries of row beyond n
            // are ignored.
            int n = x.Length;
            int vectorSize = Vector<double>.Count;
            int i = 0;
            Vector<double> sumVec = Vector<double>.Zero;
            double scalar;
            // Sums full vector-width chunks: with a Vector<double>.Count of 4 and n = 10, chunks
            // start at 0 and 4, and the tail loop adds indices 8 and 9. The summation order
            // depends on the hardware vector width, so the last bits of the result can differ
            // between machines.
            for (; i <= n - vectorSize; i += vectorSize)
            {
                var rv = new Vector<double>(row, i);
                var xv = new Vector<double>(x, i);
                sumVec += rv * xv;
            }
            // Horizontal sum of SIMD vector
            scalar = 0;
            for (int k = 0; k < vectorSize; k++)
                scalar += sumVec[k];
            // Scalar tail
            for (; i < n; i++)
                scalar += row[i] * x[i];
            return scalar;
        }

        /// <summary>Vectorized ReLU via System.Numerics.Vector&lt;double&gt;.Max.</summary>
        private static void ReluSimd(double[] a)
        {
            int n = a.Length;
            int vs = Vector<double>.Count;
            int i = 0;
            Vector<double> zero = Vector<double>.Zero;
            // Works in place, overwriting a with its clamped values, using the same chunk-and-tail
            // split as DotSimd.
            for (; i <= n - vs; i += vs)
            {
                var v = new Vector<double>(a, i);
                Vector.Max(v, zero).CopyTo(a, i);
            }
            for (; i < n; i++)
                a[i] = Math.Max(0, a[i]);
        }
    }
}
