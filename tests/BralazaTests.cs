/*
 * Unit tests for the BRALAZA fitting library. They build User, REUR/REUG, RECD, HearingAid and
 * AudiometricThresholds objects and compare the resulting arrays with the NL3Constants tables or
 * with values traced by hand. Validation is checked through the ApiErrorCode carried by each
 * ApiException, so the tests also fix which rule fires first when several could. Most array checks
 * allow 9 decimal places because the expected values are recomputed with floating-point sums.
 * Per-band tables hold 19 entries, while the audiogram results cover nine standard frequencies
 * from 125 to 8000 Hz.
 */
using System;
using System.Linq;
using BRALAZA;

namespace Tests
{
    public class BralazaTests
    {
        /// <summary>
        /// Six-frequency input audiogram shared by the conversion tests; index 2 is 1000 Hz.
        /// </summary>
        private static readonly double[] s_freq = { 250, 500, 1000, 2000, 4000, 8000 };

        /// <summary>
        /// Builds an array of count copies of value, e.g. Flat(40) gives six 40s to match s_freq.
        /// </summary>
        private static double[] Flat(double value, int count = 6) => Enumerable.Repeat(value, count).ToArray();

        /// <summary>
        /// Returns the error code of the ApiException the action throws; Assert.Throws fails the
        /// test if nothing is thrown or the exception has a different type.
        /// </summary>
        private static ApiErrorCode Code(Action action) => Assert.Throws<ApiException>(action).Code;

        [Fact]
        public void UserKeepsAgeInItsFourForms()
        {
            // The flag constructor gives a 3-month-old in the Child group.
            User child = new User(true);
            Assert.Equal((0, 3, AgeGroup.Child), (child.AgeYears, child.AgeMonths, child.AgeGroup));
            // An age group alone picks a fixed age: Adult maps to 65 years.
            Assert.Equal((65, AgeGroup.Adult), (new User(AgeGroup.Adult).AgeYears, new User(AgeGroup.Adult).AgeGroup));
            // 14 years 12 months still counts as Child while 15 years is Adult, so the boundary
            // falls at 15 whole years.
            Assert.Equal(AgeGroup.Child, new User(14, 12).AgeGroup);
            Assert.Equal(AgeGroup.Adult, new User(15).AgeGroup);
            // A birth date 20 years 5 months before today must come back as exactly those years
            // and months.
            User byBirth = new User(DateTime.Today.AddYears(-20).AddMonths(-5));
            Assert.Equal((20, 5, AgeGroup.Adult), (byBirth.AgeYears, byBirth.AgeMonths, byBirth.AgeGroup));
        }

        [Fact]
        public void UserRejectsImpossibleAges()
        {
            Assert.Equal(ApiErrorCode.InvalidAgeYears, Code(() => new User(-1)));
            Assert.Equal(ApiErrorCode.InvalidAgeMonths, Code(() => new User(1, 13)));
            Assert.Equal(ApiErrorCode.InvalidDateOfBirth, Code(() => new User(DateTime.Today.AddDays(1))));
            // The AgeMonths setter runs the same range check as the constructor.
            Assert.Equal(ApiErrorCode.InvalidAgeMonths, Code(() => new User(true).AgeMonths = -1));
        }

        [Fact]
        public void UserBornNowIsNoFutureBirth()
        {
            User user = new User(0, 0);
            Assert.Equal(0, user.Clone().AgeYears);
            // DateTime.Now is later than DateTime.Today by the time of day, so this checks that a
            // birth moment later today is not rejected as a future date.
            user.AgeDOB = DateTime.Now;
            Assert.Equal(AgeGroup.Child, user.AgeGroup);
        }

        [Theory]
        [InlineData(0, 3, MicPosition.UndisturbedField, MicDirection.Front, 0, 0)]
        [InlineData(0, 4, MicPosition.HeadSurface, MicDirection.Front, 1, 1)]
        [InlineData(3, 0, MicPosition.UndisturbedField, MicDirection.Side, 4, 2)]
        [InlineData(3, 1, MicPosition.HeadSurface, MicDirection.Side, 5, 3)]
        public void PredictedReurTakesAgeBandAndMicRow(int years, int months, MicPosition position, MicDirection direction, int band, int row)
        {
            // The expected entry is the 19 values at [band, row]; in the cases above 0y3m maps to
            // band 0, 0y4m to band 1, 3y0m to band 4 and 3y1m to band 5, while field or head
            // surface combined with front or side selects rows 0 to 3.
            double[] expected = Enumerable.Range(0, 19).Select(f => NL3Constants.REURvalues[band, row, f]).ToArray();
            Assert.Equal(expected, new PredictedREUR(new User(years, months), position, direction).REURValues);
            // Predicted REUG is expected to equal predicted REUR for the same inputs.
            Assert.Equal(expected, new PredictedREUG(new User(years, months), position, direction).REUGValues);
        }

        [Fact]
        public void MeasuredReurTakesNineteenValues()
        {
            double[] values = Enumerable.Range(0, 19).Select(i => (double)i).ToArray();
            MeasuredREUG reug = new MeasuredREUG(values, MicPosition.UndisturbedField);
            Assert.Equal(values, reug.REUGValues);
            Assert.Equal(MicPosition.UndisturbedField, reug.MicPosition);
            // 18 values instead of 19 are rejected.
            Assert.Equal(ApiErrorCode.ReurArrayLengthInvalid, Code(() => new MeasuredREUR(new double[18])));
        }

        [Fact]
        public void PredictedRecdOfAdultAddsTubingVentAndCoupler()
        {
            double[] recd = new PredictedRECD(new User(40), Tubing.Libby4, Vent.Diam2mm).RECDValues;
            // Logistic weight between 0 and 1 that mixes the baby table into the adult one.
            double babyWeight = 1 / (1 + Math.Exp(2.558 * (Math.Log10(480) - 1.461)));
            for (int i = 0; i < 19; i++)
            {
                double adult = NL3Constants.RECD_AdultValues[i];
                // Expected RECD per band: the blended adult value plus tubing row 0 for Libby4,
                // vent row 4 for Diam2mm and the RECD_H1H2Values entry.
                double expected = adult + babyWeight * (NL3Constants.RECD_BabyValues[i] - adult)
                    + NL3Constants.TubingValues[0, i] + NL3Constants.VentOutValues[4, i] + NL3Constants.RECD_H1H2Values[i];
                Assert.Equal(expected, recd[i], 9);
            }
        }

        [Theory]
        [InlineData(5, Gender.AverageUnknownOther, FittingDepth.Deep, 0, 3.0)]
        [InlineData(5, Gender.AverageUnknownOther, FittingDepth.Shallow, 0, -3.0)]
        [InlineData(5, Gender.Female, FittingDepth.Standard, 0, 0.4)]
        [InlineData(40, Gender.Male, FittingDepth.Standard, 18, -1.41)]
        public void PredictedRecdCorrectsDepthAndGender(int years, Gender gender, FittingDepth depth, int index, double change)
        {
            // Baseline from a user with default gender and depth; each case checks one index
            // against it, e.g. a deep fit adds 3 dB at index 0 for a 5-year-old and a shallow one
            // removes 3 dB.
            double plain = new PredictedRECD(new User(years)).RECDValues[index];
            Assert.Equal(plain + change, new PredictedRECD(new User(years, 0, gender), fittingDepth: depth).RECDValues[index], 9);
        }

        [Fact]
        public void PredictedRecdWithFoamTipIgnoresTubingAndVent()
        {
            User user = new User(2);
            // Earmould reference with No13 tubing and a tight vent; the foam-tip result must equal
            // it minus RECD_MoldFoamValues even though other tubing and vent are passed, so those
            // inputs have no effect once FoamTip is chosen.
            double[] mold = new PredictedRECD(user, Tubing.No13, Vent.Tight).RECDValues;
            double[] foam = new PredictedRECD(user, Tubing.Libby4, Vent.OpenDome, earpiece: Earpiece.FoamTip).RECDValues;
            for (int i = 0; i < 19; i++)
            {
                Assert.Equal(mold[i] - NL3Constants.RECD_MoldFoamValues[i], foam[i], 9);
            }
        }

        [Fact]
        public void MeasuredRecdFromHa2IsMovedToHa1()
        {
            double[] values = Flat(10, 19);
            // Without a coupler argument the values are kept as given.
            Assert.Equal(values, new MeasuredRECD(values).RECDValues);
            // With HA2 each band gains its RECD_H1H2Values entry, here 10 plus the table value.
            Assert.Equal(NL3Constants.RECD_H1H2Values.Select(v => 10 + v).ToArray(), new MeasuredRECD(values, Coupler.HA2).RECDValues);
            // A null array is reported with RecdArrayLengthInvalid.
            Assert.Equal(ApiErrorCode.RecdArrayLengthInvalid, Code(() => new MeasuredRECD(null)));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(19)]
        public void HearingAidTakesTwoToEighteenChannels(int channels)
        {
            // Both 1 and 19 fall outside the accepted 2 to 18, whether passed to the constructor
            // or to the LimitingChannels setter of a valid aid.
            Assert.Equal(ApiErrorCode.InvalidLimitingChannels, Code(() => new HearingAid(Limiting.Multichannel, channels)));
            HearingAid aid = new HearingAid(Limiting.Multichannel, 18);
            Assert.Equal(ApiErrorCode.InvalidLimitingChannels, Code(() => aid.LimitingChannels = channels));
        }

        [Fact]
        public void HearingAidSharesSpeechPowerOverItsChannels()
        {
            HearingAid aid = new HearingAid(Limiting.Multichannel, 2);
            Assert.True(aid.IsHearingAid);
            double total = NL3Constants.SValues.Sum(s => Math.Pow(10, s / 10));
            // With two channels, turning 70 minus the BWC of the first and last band back into
            // power and adding must give the total power of the SValues spectrum, checked to a
            // relative 1e-9.
            double shared = Math.Pow(10, (70 - aid.BWC[0]) / 10) + Math.Pow(10, (70 - aid.BWC[18]) / 10);
            Assert.Equal(total, shared, total * 1e-9);
            // For the long-term speech spectrum every compression threshold equals the given 52
            // dB.
            aid.calculateCompressionThresholds(52, InputSignalType.LongSpeechSpectrum);
            Assert.All(aid.CT, ct => Assert.Equal(52, ct, 9));
            aid.calculateCompressionThresholds(52, InputSignalType.Speech);
            // For speech input each threshold is shifted by the band's BWC and NL3Constants.CF,
            // e.g. CT[5] = 52 - BWC[5] + CF.
            Assert.Equal(52 - aid.BWC[5] + NL3Constants.CF, aid.CT[5], 9);
        }

        [Fact]
        public void ThresholdsDrop999AndFillTheStandardFrequencies()
        {
            // The 999 at 1000 Hz is removed from both the frequency and the threshold lists.
            AudiometricThresholds t = new AudiometricThresholds(new double[] { 250, 500, 1000, 2000, 4000 }, new double[] { 40, 45, 999, 60, 70 });
            Assert.Equal(new double[] { 250, 500, 2000, 4000 }, t.ACFreq);
            // Over the nine standard frequencies 125..8000 Hz the 250 Hz value is held below 250
            // Hz and the 4000 Hz value above 4000 Hz, and 1000 Hz gets 52.5, halfway between 45 at
            // 500 and 60 at 2000.
            Assert.Equal(new double[] { 40, 40, 45, 52.5, 60, 65.75, 70, 70, 70 }, t.ACHLStd);
        }

        [Theory]
        [InlineData(new double[] { 250, 1000, 2000 }, 3, ApiErrorCode.MissingRequiredFrequencies)]
        [InlineData(new double[] { 250, 500, 1000 }, 3, ApiErrorCode.MissingRequiredFrequencies)]
        [InlineData(new double[] { 500 }, 1, ApiErrorCode.TooFewAcThresholds)]
        [InlineData(new double[] { 500, 2000 }, 3, ApiErrorCode.AcFreqThresholdMismatch)]
        public void ThresholdsNeedAirConductionAt500And2000Hz(double[] freq, int count, ApiErrorCode code)
        {
            // The { 500 } case gives TooFewAcThresholds rather than the missing-frequency code, so
            // the count check comes first; { 500, 2000 } with three levels hits the length
            // mismatch.
            Assert.Equal(code, Code(() => new AudiometricThresholds(freq, Flat(40, count))));
        }

        [Fact]
        public void StandardisingNeedsBoth500And2000Hz()
        {
            AudiometricThresholds t = new AudiometricThresholds(new double[] { 500, 2000 }, new double[] { 40, 50 });
            // The ACFreq setter accepts a list without 2000 Hz; the error appears only when
            // ACHLStd is read, which the discard forces.
            t.ACFreq = new double[] { 500, 1000 };
            Assert.Equal(ApiErrorCode.MissingRequiredFrequencies, Code(() => _ = t.ACHLStd));
        }

        [Theory]
        [InlineData(new double[] { 500 }, 1, ApiErrorCode.TooFewBcThresholds)]
        [InlineData(new double[] { 500, 1000 }, 2, ApiErrorCode.MissingRequiredFrequencies)]
        [InlineData(new double[] { 500, 2000 }, 1, ApiErrorCode.BcFreqThresholdMismatch)]
        public void BoneConductionNeeds500And2000Hz(double[] bcFreq, int count, ApiErrorCode code)
        {
            // Bone checks use a valid six-point air audiogram, so only the bone arrays can fail.
            Assert.Equal(code, Code(() => new AudiometricThresholds(s_freq, Flat(40), bcFreq, Flat(20, count))));
        }

        [Fact]
        public void BoneConductionGivesSmoothedAirBoneGap()
        {
            double[] f = { 250, 500, 1000, 2000, 4000 };
            // Air at 50 and bone at 30 across 250..4000 Hz give a 20 dB gap.
            AudiometricThresholds t = new AudiometricThresholds(f, Flat(50, 5), f, Flat(30, 5));
            // Indices 2..5 are 500, 1000, 2000 and 3000 Hz in the standard list.
            for (int i = 2; i <= 5; i++)
            {
                Assert.Equal(20, t.ABGStd[i], 9);
            }
            // At 1000 Hz both HStd and BCHLStd are 30; rounding to 9 decimals lets the tuple
            // compare exactly.
            Assert.Equal((30, 30), (Math.Round(t.HStd[3], 9), Math.Round(t.BCHLStd[3], 9)));
        }

        [Fact]
        public void AirBoneGapAtTheStandardFrequenciesIsTakenAsMeasured()
        {
            double[] std = { 125, 250, 500, 1000, 2000, 3000, 4000, 6000, 8000 };
            double[] gaps = { 5, 10, 0, 20, 15, 30, 10, 0, 25 };
            // Bone is set to 10 minus each gap, so air minus bone equals gaps exactly at every
            // standard frequency.
            AudiometricThresholds t = new AudiometricThresholds(std, Flat(10, 9), std, gaps.Select(g => 10 - g).ToArray());
            Assert.Equal(gaps, t.ABGStd);
            // At 8000 Hz bone is 10 - 25 = -15, and HStd there is expected to be 0.
            Assert.Equal(0, t.HStd[8]);
        }

        [Fact]
        public void ConvertsInsertEarphoneThresholds()
        {
            double[] hl = Flat(40);
            // SPL conversion adds REDDValues[9] to the 1000 Hz threshold at s_freq index 2.
            Assert.Equal(40 + NL3Constants.REDDValues[9], NL3Convert.InsertEarphoneThresholdsSPL(s_freq, hl).ACHL[2], 9);
            // A measured RECD 3 dB above the adult table plus RECD_H1H2Values makes every
            // converted threshold 43, 3 above the input 40.
            double[] recd = NL3Constants.RECD_AdultValues.Select((v, i) => v + NL3Constants.RECD_H1H2Values[i] + 3).ToArray();
            Assert.All(NL3Convert.InsertEarphoneThresholdsHL(s_freq, hl, new MeasuredRECD(recd)).ACHL, v => Assert.Equal(43, v, 9));
            double[] redd = NL3Constants.REDDValues.Select(v => v - 5).ToArray();
            // Passing a REDD 5 dB below the table gives 35 at every frequency.
            Assert.All(NL3Convert.InsertEarphoneThresholdsHL(s_freq, hl, new MeasuredRECD(recd), redd).ACHL, v => Assert.Equal(35, v, 9));
            // NHL conversion of six 40s returns four values, rounded to 9 decimals before
            // comparing.
            Assert.Equal(new double[] { 30, 35, 40, 45 }, NL3Convert.InsertEarphoneThresholdsNHL(s_freq, hl).ACHL.Select(v => Math.Round(v, 9)));
        }

        [Fact]
        public void ConvertsSoundFieldThresholdsByTheClientsReur()
        {
            double[] hl = Flat(40);
            // With the user's own predicted REUR the loudspeaker HL thresholds stay at 40.
            Assert.All(NL3Convert.LoudspeakerThresholdsHL(s_freq, hl, new User(30)).ACHL, v => Assert.Equal(40, v, 9));
            double[] reur = new PredictedREUR(new User(30)).REURValues.Select(v => v + 2).ToArray();
            // A measured REUR 2 dB above the predicted one raises every result by 2, to 42.
            Assert.All(NL3Convert.LoudspeakerThresholdsHL(s_freq, hl, new MeasuredREUR(reur)).ACHL, v => Assert.Equal(42, v, 9));
        }
    }
}
