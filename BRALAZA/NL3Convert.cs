using System;
using System.Linq;

namespace BRALAZA
{
    /// <summary>
    /// This class has static methods to insert a given converted audiometric thresholds
    /// into an AudiometricThresholds object as per section 2.1 in the IXRETEC-NL3 document.
    /// </summary>
    public static class NL3Convert
    {
        #region Conversion of effective masked thresholds

        /// <summary>
        /// This method takes audiometric thesholds in dB HL from the
        /// earphone transducer and returns thresholds in dB SPL (as an AudiometricThresholds object)
        /// compensated for the REDD assuming the provided AC thresholds
        /// were generated at ERE REFTHOB frequencies.
        /// </summary>
        /// <param name="acFreq">The catch frequencies or frequencies used to
        /// generate the provided ACHL thresholds from a transducer in dB HL.</param>
        /// <param name="acHL"> The measured/estimated air-conduction thresholds in dB HL.</param>
        /// <exception cref="BRALAZA.ApiException"> An ApiException is thrown if the number of
        /// provided thresholds is not the same as the number of frequencies.</exception>
        /// <returns> The converted thresholds as an AudiometricThresholds object giving dB SPL values.</returns>
        public static AudiometricThresholds InsertEarphoneThresholdsSPL(double[] acFreq, double[] acHL)
        {
            /* Create the AudiometricThresholds object that contains the API-provided
             * ACHL thresholds measured from an earphone transducer. If the API-provided
             * THOB thresholds were not generated at the catch frequencies,
             * they will be linearly interpolated.
             */
            AudiometricThresholds audHL = new AudiometricThresholds(acFreq, acHL);

            /* Start the job of converting the API-provided ACHLs/THOBs --
             * First, compensate for the REDD to get to eardrum thresholds in dB SPL
             * converted from the THOBs measured with an HL transducer
             */
            double[] redd = (double[])NL3Constants.REDDValues.Clone();
            // Both arrays are read at 19 positions, so audHL.ACHLTHOB and NL3Constants.REDDValues
            // must each hold at least 19 values, one per third-octave frequency.
            double[] ronlyspl = new double[19];
            for (int i = 0; i < 19; i++)
                ronlyspl[i] = audHL.ACHLTHOB[i] + redd[i];

            // The 19-point result is reduced to the HL frequency set, so the frequencies it is
            // paired with on the next line must be NL3Constants.HLFrequencyValues and no other
            // set.
            double[] splHl = Utils.ConvertToHLFreqs(ronlyspl);
            return new AudiometricThresholds(NL3Constants.HLFrequencyValues, splHl);
        }

        /// <summary>
        /// This method takes audiometric thesholds in dB HL from the
        /// earphone transducer and returns thresholds in dB SPL (as an AudiometricThresholds object)
        /// compensated for the RECD using predicted RECD assuming the provided AC/THOB thresholds
        /// were generated at ERE-based REFTHOB frequencies.
        /// </summary>
        /// <param name="acFreq">The normalization integers -- corresponding to the frequencies used to
        /// generate the provided AC thresholds from a transducer in dB HL.
        /// Set this to one of the ERE-based REFTHOB frequencies.
        /// <see cref="NL3Constants.ThobFrequencyValues"/>.</param>
        /// <param name="acHL"> The measured/estimated air-conduction thresholds in dB HL.</param>
        /// <param name="user">User characteristics.</param>
        /// <exception cref="BRALAZA.ApiException"> An ApiException is thrown if the number of
        /// provided thresholds is not the same as the number of frequencies.</exception>
        /// <returns> The converted thresholds as an AudiometricThresholds object giving dB SPL values
        /// compensated for the RECD.</returns>
        public static AudiometricThresholds InsertEarphoneThresholdsHL(double[] acFreq, double[] acHL, User user)
        {
            // This overload always predicts the RECD with a foam tip, whatever earpiece the user
            // actually has. The earpiece choice matters because the called overload only removes
            // the mold-to-foam difference from its reference RECD when the earpiece is FoamTip.
            PredictedRECD recd = new PredictedRECD(user, earpiece: Earpiece.FoamTip);
            return InsertEarphoneThresholdsHL(acFreq, acHL, recd);
        }

        /// <summary>
        /// This method takes audiometric thesholds in dB HL from the
        /// earphone transducer and returns thresholds in dB SPL (as an AudiometricThresholds object)
        /// compensated for the RECD assuming the provided AC/THOB thresholds
        /// were generated at ERE-based REFTHOB frequencies.
        /// </summary>
        /// <param name="acFreq">THe frequencies used to
        /// generate the provided AC thresholds.
        /// Set this to one of the ERE-based REFTHOB frequencies.
        /// <see cref="NL3Constants.ThobFrequencyValues"/>.</param>
        /// <param name="acHL"> The measured/estimated air-conduction thresholds in dB HL.</param>
        /// <param name="recd">The RECD object containing the RECD values obtained from an HA_1, HA_2 or
        /// predicted model.</param>
        /// <param name="redd">Provide an estimate of the REDD to use. The REDD derived from the RECD
        /// will be used as default if this argument is not supplied or passed in as null.</param>
        /// <exception cref="BRALAZA.ApiException"> An ApiException is thrown if the number of
        /// provided thresholds is not the same as the number of frequencies.</exception>
        /// <returns> The converted thresholds as an AudiometricThresholds object giving dB SPL values
        /// compensated for the RECD.</returns>
        public static AudiometricThresholds InsertEarphoneThresholdsHL(double[] acFreq, double[] acHL,
            RECD recd, double[] redd = null)
        {
            /* Create the AudiometricThresholds object that contains the API-provided
             * ACHL thresholds measured from an earphone transducer. If the API-provided
             * THOB thresholds were not generated at the catch frequencies,
             * they will be linearly interpolated.
             */
            AudiometricThresholds audHL = new AudiometricThresholds(acFreq, acHL);

            /* Start the job of converting the API-provided ACHLs/THOBs --
             * First, correct to eardrum and compensate for the REDD
             * to get to an equivalent of eardrum thresholds in dB SPL converted from HL transducer
             */
            double[] redd_core = (double[])NL3Constants.REDDValues.Clone();
            // Builds the reference RECD that the client's RECD is compared against: the adult
            // average, minus the mold-to-foam difference when the earpiece is a foam tip, then
            // moved to the HA-1 basis by adding RECD_H1H2Values. PredictedRECD and an HA-2
            // MeasuredRECD are also moved to that basis by adding RECD_H1H2Values, so both sides
            // of the difference below are on the same coupler basis.
            double[] recd_aver_medium_core = (double[])NL3Constants.RECD_AdultValues.Clone();
            if (recd.Earpiece == Earpiece.FoamTip)
            {
                for (int i = 0; i < 19; i++)
                    recd_aver_medium_core[i] -= NL3Constants.RECD_MoldFoamValues[i];
            }
            // This step has to come after the foam-tip subtraction so that the reference is built
            // the same way PredictedRECD builds its own values.
            for (int i = 0; i < 19; i++)
                recd_aver_medium_core[i] += NL3Constants.RECD_H1H2Values[i];
            double[] client_redd = new double[19];
            // With no REDD supplied, the client's REDD is the average REDD shifted by how far the
            // client's RECD departs from the reference RECD. For example, an average REDD of 5, a
            // client RECD of 12 and a reference of 10 give 5 + 12 - 10 = 7.
            if (redd == null)
            {
                for (int i = 0; i < 19; i++)
                    client_redd[i] = redd_core[i] + recd.RECDValues[i] - recd_aver_medium_core[i];
            }
            else
            {
                // A REDD supplied by the caller is used as it is and replaces the RECD-based
                // estimate completely. It must hold at least 19 values.
                for (int i = 0; i < 19; i++)
                    client_redd[i] = redd[i];
            }

            // The result is the HL value plus (client REDD - average REDD). The average REDD
            // cancels, so with the RECD-based estimate this reduces to HL + RECD - reference RECD.
            // For example, HL 40 with a client REDD of 7 against an average of 5 gives 42.
            double[] ronlyspl = new double[19];
            for (int i = 0; i < 19; i++)
                ronlyspl[i] = audHL.ACHLTHOB[i] + client_redd[i] - redd_core[i];

            double[] splHl = Utils.ConvertToHLFreqs(ronlyspl);
            return new AudiometricThresholds(NL3Constants.HLFrequencyValues, splHl);
        }

        /// <summary>
        /// This method takes dB nHL thresholds from the provided AC_NHL_frequencies
        /// (anticipated: 500, 1k/1.5k, 2k, 4k) and returns thresholds in dB HL (as an AudiometricThresholds object)
        /// in anticipation of a call to convert to dB SPL.
        /// </summary>
        /// <param name="acFreq">The catch frequencies -- corresponding to the frequencies used to
        /// generate the provided AC thresholds from a transducer in dB HL.
        /// Set this to one of IXRETEC-NL3 ERE-based REFTHOB frequencies.
        /// <see cref="NL3Constants.ThobFrequencyValues"/>.</param>
        /// <param name="acHL"> The measured/estimated air-conduction thresholds in dB HL.</param>
        /// <exception cref="BRALAZA.ApiException"> An ApiException is thrown if the number of
        /// provided thresholds is not the same as the number of frequencies.</exception>
        /// <returns> The converted thresholds as an AudiometricThresholds object giving dB HL values.</returns>
        public static AudiometricThresholds InsertEarphoneThresholdsNHL(double[] acFreq, double[] acHL)
        {
            /* Create the AudiometricThresholds object that contains the API-provided
             * ACHL/THOB thresholds measured from an earphone transducer. If the API-provided
             * THOB thresholds were not generated at the catch frequencies + 6-kHz,
             * they will be linearly interpolated.
             */
            AudiometricThresholds audHL = new AudiometricThresholds(acFreq, acHL);

            /* Start the job of converting the API-provided ACHL/THOB dB SPL
             * to dB HL by adding offsets-mu_NHL,i -- the mu values corresponding
             * to THOB for the nHL,i-frequencies. see eqns 5 and 6 in the Standard.
             */
            double[] MUnHL_Values = new double[4];
            // Only four of the 19 interpolated values are used here. Index 6 becomes the 500 Hz
            // entry with 10 dB subtracted, index 9 becomes 1000 Hz with 5 subtracted, index 12
            // becomes 2000 Hz unchanged, and index 15 becomes 4000 Hz with 5 added. The indices
            // and the output frequencies must change together.
            MUnHL_Values[0] = audHL.ACHLTHOB[6] - 10.0D;
            MUnHL_Values[1] = audHL.ACHLTHOB[9] - 5.0D;
            MUnHL_Values[2] = audHL.ACHLTHOB[12];
            MUnHL_Values[3] = audHL.ACHLTHOB[15] + 5.0D;

            // The output has only four points, so it carries none of the other third-octave
            // values.
            return new AudiometricThresholds(new double[] { 500, 1000, 2000, 4000 }, MUnHL_Values);
        }
        #endregion

        #region Convert to Sound-Field (Loudspeaker) Thresholds

        /// <summary>
        /// This method takes audiometric thesholds in dB HL from the
        /// earphone transducer and returns loudspeaker thresholds in dB HL (as an AudiometricThresholds object)
        /// compensated for the REUR using Predicted REUR (uses few user characteristics:
        /// <paramref name="user"/>.
        /// </summary>
        /// <param name="acFreq">The catch frequencies or frequencies corresponding
        /// to the given air-conduction thresholds in dB HL.</param>
        /// <param name="acHL"> The measured/estimated air-conduction thresholds in dB HL.</param>
        /// <param name="user">User characteristics. See <see cref="User"/></param>
        /// <exception cref="BRALAZA.ApiException"> An ApiException is thrown if the number of
        /// provided thresholds is not the same as the number of frequencies.</exception>
        /// <returns> The converted thresholds as an AudiometricThresholds object giving dB NHL values.</returns>
        public static AudiometricThresholds LoudspeakerThresholdsHL(double[] acFreq, double[] acHL, User user)
        {
            // The predicted REUR here uses the default head-surface, front-facing microphone.
            PredictedREUR reur = new PredictedREUR(user);
            return LoudspeakerThresholdsHL(acFreq, acHL, reur);
        }

        /// <summary>
        /// This method takes audiometric thesholds in dB HL from the
        /// earphone transducer and returns loudspeaker thresholds in dB HL (as an AudiometricThresholds object)
        /// compensated for the REUR using the provided <paramref name="reur"/>
        /// rather than using the predicted REUR.
        /// </summary>
        /// <param name="acFreq">The catch frequencies or frequencies corresponding
        /// to the given air-conduction thresholds in dB HL.</param>
        /// <param name="acHL"> The measured/estimated air-conduction thresholds in dB HL.</param>
        /// <param name="reur">Provide the REUR object. This can be <see cref="BRALAZA.PredictedREUR"/>
        /// or <see cref="BRALAZA.MeasuredREUR"/> objects.</param>
        /// <exception cref="BRALAZA.ApiException"> An ApiException is thrown if the number of
        /// provided thresholds is not the same as the number of frequencies.</exception>
        /// <returns> The converted thresholds as an AudiometricThresholds object giving dB NHL values.</returns>
        public static AudiometricThresholds LoudspeakerThresholdsHL(double[] acFreq, double[] acHL, REUR reur)
        {
            /* Create the AudiometricThresholds object that contains the API-provided
             * ACHL thresholds measured from an earphone transducer. If the API-provided
             * THOB thresholds were not generated at the catch frequencies,
             * they will be linearly interpolated.
             */
            AudiometricThresholds audHL = new AudiometricThresholds(acFreq, acHL);

            /* Create a User object with the default REUR assumptions
             */
            PredictedREUR predictedReur = new PredictedREUR(
                new User(isChild: false, gender: Gender.AverageUnknownOther,
                experience: Experience.Experienced,
                language: Language.Nontonal));

            /* Start the job of converting the API-provided ACHLs/THOBs --
             * First, correct to the predicted REUR for the single user
             */
            double[] huf = new double[19];
            // This correction is relative, not absolute: it adds the client's REUR and subtracts
            // the REUR predicted for a default adult. When reur is that same default prediction
            // the two cancel, and the output equals the interpolated HL values. reur.REURValues
            // must hold 19 values; an REUR with no values returns an empty array, and indexing
            // into it would fail.
            for (int i = 0; i < 19; i++)
                huf[i] = audHL.ACHLTHOB[i] + reur.REURValues[i] - predictedReur.REURValues[i];

            // The values are reduced to the HL frequency set in the same way as the earphone
            // conversions.
            double[] hufHl = Utils.ConvertToHLFreqs(huf);
            return new AudiometricThresholds(NL3Constants.HLFrequencyValues, hufHl);
        }

        /// <summary>
        /// This method takes audiometric thesholds in dB HL from the
        /// earphone transducer and returns loudspeaker thresholds in dB SPL (as an AudiometricThresholds object)
        /// compensated for the REUR used for the given user.
        /// </summary>
        /// <param name="acFreq">The catch frequencies or frequencies corresponding
        /// to the given air-conduction thresholds in dB HL.</param>
        /// <param name="acHL"> The measured/estimated air-conduction thresholds in dB HL.</param>
        /// <param name="user">User characteristics. See <see cref="User"/></param>
        /// <exception cref="BRALAZA.ApiException"> An ApiException is thrown if the number of
        /// provided thresholds is not the same as the number of frequencies.</exception>
        /// <returns> The converted thresholds as an AudiometricThresholds object giving dB NHL values.</returns>
        public static AudiometricThresholds LoudspeakerThresholdsSPL(double[] acFreq, double[] acHL, User user)
        {
            // The predicted REUR here uses the default head-surface, front-facing microphone.
            PredictedREUR reur = new PredictedREUR(user);
            return LoudspeakerThresholdsSPL(acFreq, acHL, reur);
        }

        /// <summary>
        /// This method takes audiometric thesholds in dB HL from the
        /// earphone transducer and returns loudspeaker thresholds in dB SPL (as an AudiometricThresholds object)
        /// compensated for the REUR using the provided <paramref name="reur"/>
        /// rather than using the predicted REUR.
        /// </summary>
        /// <param name="acFreq">The catch frequencies or frequencies corresponding
        /// to the given air-conduction thresholds in dB HL.</param>
        /// <param name="acHL"> The measured/estimated air-conduction thresholds in dB HL.</param>
        /// <param name="reur">Provide the REUR object. This can be <see cref="BRALAZA.PredictedREUR"/>
        /// or <see cref="BRALAZA.MeasuredREUR"/> objects.</param>
        /// <exception cref="BRALAZA.ApiException"> An ApiException is thrown if the number of
        /// provided thresholds is not the same as the number of frequencies.</exception>
        /// <returns> The converted thresholds as an AudiometricThresholds object giving dB NHL values.</returns>
        public static AudiometricThresholds LoudspeakerThresholdsSPL(double[] acFreq, double[] acHL, REUR reur)
        {
            /* Create the AudiometricThresholds object that contains the API-provided
             * ACHL thresholds measured from an earphone transducer. If the API-provided
             * THOB thresholds were not generated at the catch frequencies,
             * they will be linearly interpolated.
             */
            AudiometricThresholds audHL = new AudiometricThresholds(acFreq, acHL);

            /* Create a User object with the default REUR assumptions
             */
            PredictedREUR predictedReur = new PredictedREUR(
                new User(isChild: false, gender: Gender.AverageUnknownOther,
                experience: Experience.Experienced,
                language: Language.Nontonal));

            /* Start the job of converting the API-provided ACHLs/THOBs --
             * First, correct to the predicted REUR for the single user
             * and then convert to dB SPL by subtracting the MAF
             */
            double[] hufmaf = new double[19];
            // This is the same relative REUR correction as in LoudspeakerThresholdsHL, with
            // MAFValues subtracted at each third-octave point as well. For example, HL 30, a
            // client REUR of 12, a default REUR of 10 and an MAF of 8 give 30 + 12 - 10 - 8 = 24.
            for (int i = 0; i < 19; i++)
                hufmaf[i] = audHL.ACHLTHOB[i] + reur.REURValues[i] - NL3Constants.MAFValues[i] - predictedReur.REURValues[i];

            double[] hufHlMaf = Utils.ConvertToHLFreqs(hufmaf);

            return new AudiometricThresholds(NL3Constants.HLFrequencyValues, hufHlMaf);
        }
        #endregion
    }
}
