using System;
using System.Linq;

namespace BRALAZA
{
    /// <summary>
    /// This class defines the User characteristics in terms of age, gender and experience
    /// with hearing aids. This is used to switch various model configurations such as
    /// REUR and BRALAZA prescription (the ears) between Adult and Child ages.
    /// </summary>
    public class User
    {
        /// <summary>
        /// Age is held in two forms, years plus months and a date of birth. Every constructor and
        /// setter keeps the two in step and re-derives ageGroup from the years.
        /// </summary>
        private int ageYears; // Age in years
        private int ageMonths; // Additional months
        private DateTime ageDOB;
        /// <summary>
        /// The threshold is 15 whole years: 14 years and 12 months still counts as Child.
        /// </summary>
        private AgeGroup ageGroup; // Child = <15 or Adult = 15+
        private Gender gender;
        private Experience experience;
        private Language language;
        
        /// <summary>
        /// Create a User who is either Adult (65 years old) or Child (3 months old)
        /// </summary>
        /// <param name="isChild">Set this to true for Child, or False for Adult (65 years old),
        /// as applicable. The call will default to a non-binary age for average,
        /// sex-unknown and non-native language models.</param>
        /// <param name="gender"> One of the defined <see cref="Gender"/>: enum values</param>
        /// <param name="experience"> One of the defined <see cref="Experience"/>: enum values</param>
        /// <param name="language"> One of the defined <see cref="Language"/>: enum values</param>
        public User(bool isChild = false,
            Gender gender = Gender.AverageUnknownOther,
            Experience experience = Experience.Experienced,
            Language language = Language.Nontonal)
        {
            // The boolean form has only two fixed ages: 65 years for an adult and 3 months for a
            // child. That puts the child in the youngest REUR band (3 months or less).
            if (!isChild)
            {
                this.ageYears = 65;
                this.ageMonths = 0;
                this.ageGroup = AgeGroup.Adult;
            }
            else
            {
                this.ageYears = 0;
                this.ageMonths = 3;
                this.ageGroup = AgeGroup.Child;
            }
            // The date of birth is counted back from DateTime.Now, time of day included.
            this.ageDOB = DateTime.Now.AddYears(-ageYears).AddMonths(-this.ageMonths);

            this.gender = gender;
            this.experience = experience;
            this.language = language;
        }

        /// <summary>
        /// Create a User who is either Adult or Child (65 years old or 3 months old).
        /// </summary>
        /// <param name="ageGroup"> Select either AgeGroup.Adult or AgeGroup.Child</param>
        /// <param name="gender">One of the defined <see cref="Gender"/>: enum values</param>
        /// <param name="experience">One of the defined <see cref="Experience"/>: enum values</param>
        /// <param name="language"> One of the defined <see cref="Language"/>: enum values</param>
        public User(AgeGroup ageGroup, Gender gender = Gender.AverageUnknownOther,
            Experience experience = Experience.Experienced, Language language = Language.Nontonal)
        {
            // AgeGroup.Adult gives 65 years and 0 months, and any other value gives 0 years and 3
            // months, the same ages as the boolean constructor.
            this.ageGroup = ageGroup;
            if (ageGroup == AgeGroup.Adult)
            {
                this.ageYears = 65;
                this.ageMonths = 0;
            }
            else
            {
                this.ageYears = 0;
                this.ageMonths = 3;
            }
            this.ageDOB = DateTime.Now.AddYears(-ageYears).AddMonths(-this.ageMonths);

            this.gender = gender;
            this.experience = experience;
            this.language = language;
        }

        /// <summary>
        /// Create a User by specifying the age in years months
        /// </summary>
        /// <param name="ageYears">Age in Years</param>
        /// <param name="ageMonths">Age in additional months</param>
        /// <param name="gender">One of the defined <see cref="Gender"/>: enum values</param>
        /// <param name="experience">One of the defined <see cref="Experience"/>: enum values</param>
        /// <param name="language"> One of the defined <see cref="Language"/>: enum values</param>
        public User(int ageYears, int ageMonths = 0, Gender gender = Gender.AverageUnknownOther,
            Experience experience = Experience.Experienced, Language language = Language.Nontonal)
        {
            if (ageYears < 0)
            {
                throw new ApiException(ApiErrorCode.InvalidAgeYears, "ageYears Age in years must be >= 0");
            }
            // The upper bound is 12 inclusive, so 5 years 12 months is accepted here, and the REUR
            // and RECD models then treat it as 72 months.
            if (ageMonths < 0 || ageMonths > 12)
            {
                throw new ApiException(ApiErrorCode.InvalidAgeMonths, "ageMonths Number of months must be between 0 and 12");
            }

            this.ageYears = ageYears;
            this.ageMonths = ageMonths;
            this.ageDOB = DateTime.Now.AddYears(-this.ageYears).AddMonths(-this.ageMonths);

            // The group depends only on whole years, so any number of extra months never moves a
            // 14-year-old into Adult.
            if (ageYears >= 15)
            {
                ageGroup = AgeGroup.Adult;
            }
            else
            {
                ageGroup = AgeGroup.Child;
            }

            this.gender = gender;
            this.experience = experience;
            this.language = language;
        }

        /// <summary>
        /// Create a User by specifying the age in years months
        /// </summary>
        /// <param name="dateOfBirth">Date of Birth</param>
        /// <param name="gender">One of the defined <see cref="Gender"/>: enum values</param>
        /// <param name="experience">One of the defined <see cref="Experience"/>: enum values</param>
        /// <param name="language"> One of the defined <see cref="Language"/>: enum values</param>
        public User(DateTime dateOfBirth, Gender gender = Gender.AverageUnknownOther,
            Experience experience = Experience.Experienced, Language language = Language.Nontonal)
        {
            DateTime currentDateOnly = DateTime.Today;
            // The check compares against today's date. A birth time later today still passes,
            // because a DateTime with a time of day after midnight is greater than Today only if
            // it falls on a later date.
            if (dateOfBirth.Date > currentDateOnly)
            {
                throw new ApiException(ApiErrorCode.InvalidDateOfBirth, "dateOfBirth Date of birth cannot be in the future.");
            }

            this.ageDOB = dateOfBirth;

            // Whole years are counted down by one when this year's birthday has not yet arrived.
            ageYears = currentDateOnly.Year - dateOfBirth.Year;
            if (currentDateOnly.Month < dateOfBirth.Month ||
                (currentDateOnly.Month == dateOfBirth.Month && currentDateOnly.Day < dateOfBirth.Day))
            {
                ageYears--;
            }

            // Months are counted the same way, borrowing 12 when the result is negative. For
            // example, born on day 20 of month 8 with today being day 10 of month 3: 3 - 8 = -5,
            // minus 1 because day 10 is before day 20, gives -6, plus 12 gives 6 months.
            ageMonths = currentDateOnly.Month - dateOfBirth.Month;
            if (currentDateOnly.Day < dateOfBirth.Day)
            {
                ageMonths--;
            }
            if (ageMonths < 0)
            {
                ageMonths += 12;
            }

            if (ageYears >= 15)
            {
                ageGroup = AgeGroup.Adult;
            }
            else
            {
                ageGroup = AgeGroup.Child;
            }

            this.gender = gender;
            this.experience = experience;
            this.language = language;
        }

        /// <summary>
        /// Clone the User object.
        /// </summary>
        /// <returns>Cloned copy of the User object</returns>
        internal User Clone()
        {
            // A field by field copy, so the age and its group stay as the original holds them.
            return (User)this.MemberwiseClone();
        }

        /// <summary>
        /// Get or Set Age in years.
        /// </summary>
        public int AgeYears
        {
            get
            {
                return ageYears;
            }

            set
            {
                if (value < 0)
                {
                    throw new ApiException(ApiErrorCode.InvalidAgeYears, "AgeYears Age in years must be >= 0");
                }

                ageYears = value;
                // Changing the years also moves the date of birth and can switch the age group.
                // The months are kept as they are.
                this.ageDOB = DateTime.Now.AddYears(-ageYears).AddMonths(-ageMonths);

                if (ageYears >= 15)
                {
                    ageGroup = AgeGroup.Adult;
                }
                else
                {
                    ageGroup = AgeGroup.Child;
                }
            }
        }

        /// <summary>
        /// Get or Set age in months.
        /// </summary>
        public int AgeMonths
        {
            get
            {
                return ageMonths;
            }

            set
            {
                if (value < 0 || value > 12)
                {
                    throw new ApiException(ApiErrorCode.InvalidAgeMonths, "AgeMonths Number of months must be between 0 and 12");
                }

                ageMonths = value;
                // Changing the months moves the date of birth but never the age group, because the
                // group depends on years only.
                this.ageDOB = DateTime.Now.AddYears(-ageYears).AddMonths(-ageMonths);
            }
        }

        /// <summary>
        /// Age group is read-only -- read as <see cref="AgeGroup"/>.
        /// </summary>
        public AgeGroup AgeGroup
        {
            get
            {
                return this.ageGroup;
            }
        }

        /// <summary>
        /// Get or Set age using Date-of-Birth.
        /// </summary>
        public DateTime AgeDOB
        {
            get
            {
                return ageDOB;
            }

            set
            {
                DateTime currentDate = DateTime.Today;
                if (value.Date > currentDate)
                {
                    throw new ApiException(ApiErrorCode.InvalidDateOfBirth, "AgeDOB Date of birth cannot be in the future.");
                }
                // This follows the same year and month arithmetic as the date-of-birth
                // constructor, so the two forms stay in agreement.
                ageDOB = value;

                ageYears = currentDate.Year - value.Year;
                if (currentDate.Month < value.Month || (currentDate.Month == value.Month && currentDate.Day < value.Day))
                {
                    ageYears--;
                }

                ageMonths = currentDate.Month - value.Month;
                if (currentDate.Day < value.Day)
                {
                    ageMonths--;
                }
                if (ageMonths < 0)
                {
                    ageMonths += 12;
                }

                if (ageYears >= 15)
                {
                    ageGroup = AgeGroup.Adult;
                }
                else
                {
                    ageGroup = AgeGroup.Child;
                }
            }
        }

        /// <summary>
        /// Get the User's gender 
        /// </summary>
        public Gender Gender
        {
            get
            {
                return gender;
            }

            set
            {
                gender = value;
            }
        }

        /// <summary>
        /// Get/Set experience with hearing aids <see cref="User.Experience"/>
        /// </summary>
        public Experience Experience
        {
            get
            {
                return experience;
            }

            set
            {
                experience = value;
            }
        }

        /// <summary>
        /// Get/Set the native language of the user <see cref="Language"/> of the user
        /// </summary>
        public Language Language
        {
            get
            {
                return language;
            }

            set
            {
                language = value;
            }
        }

        /// <summary>
        /// Prettify the object for easy reading
        /// </summary>
        /// <returns>string representation of the User object</returns>
        public override string ToString()
        {
            return string.Format("User\n  AgeGroup:\t{0}\n  AgeYears:\t{1}\n AgeMonths:\t{2}\n  AgeDOB:\t\t{3}\n  Gender:\t{4}\n  Experience:\t{5}\n  Language:\t{6}\n", this.AgeGroup, this.AgeYears, this.AgeMonths,this.AgeDOB, this.Gender, this.Experience, this.Language);
        }
    }

    /// <summary>
    /// Contains methods and properties that specify the Real-Ear to Unaided Response <see cref="REUR"/>
    /// for loudspeakers in free-field.
    /// </summary>
    public class REUR
    {
        /// <summary>
        /// Each instance gets its own copy of the frequency list, so a caller who changes the
        /// returned array cannot alter NL3Constants.
        /// </summary>
        private readonly double[] reurFrequencies = (double[])NL3Constants.ThobFrequencyValues.Clone();
        private protected double[] thisReurValues = null;
        private protected MicPosition thisMicPosition = MicPosition.HeadSurface;
        private protected MicDirection thisMicDirection;

        /// <summary>
        /// Retrieve REUR frequencies (Hz)
        /// </summary>
        public double[] REURFrequencies
        {
            get { return reurFrequencies; }
        }

        /// <summary>
        /// Return the REUR values at the 19 3rd-octave frequencies as a double array.
        /// These may be predicted or measured.
        /// </summary>
        public double[] REURValues
        {
            // Returns an empty array rather than null when no values have been set. Code that
            // indexes 19 entries into the result then fails.
            get { return thisReurValues ?? Array.Empty<double>(); }
        }

        /// <summary>
        /// Return mic position
        /// </summary>
        public MicPosition MicPosition
        {
            get { return this.thisMicPosition; }
        }

        /// <summary>
        /// Return mic, direction
        /// </summary>
        public MicDirection MicDirection
        {
            get { return this.thisMicDirection; }
        }
    }


    /// <summary>
    /// Contains methods and properties that enable the user to select from the available
    /// Predicted REUR (see <see cref="PredictedREUR"/>.
    /// </summary>
    public class PredictedREUR : REUR
    {
        /// <summary>
        /// Create a prediced REUR model for a given user.
        /// </summary>
        /// <param name="user">User object containing age info</param>
        /// <param name="micPosition">Position of recording mic. Default: Head Surface</param>
        /// <param name="micDirection">Direction of the recording mic. Default: Front</param>
        public PredictedREUR(User user,
            MicPosition micPosition = MicPosition.HeadSurface,
            MicDirection micDirection = MicDirection.Front)
        {
            this.thisMicPosition = micPosition;
            this.thisMicDirection = micDirection;
            // The model is keyed on total months, so 1 year 2 months becomes 14.
            int ageMonths = user.AgeYears * 12 + user.AgeMonths;
            SetREURValues(ageMonths);
        }

        /// <summary>
        /// Set the predicted REUR
        /// </summary>
        /// <param name="ageMonths">Age in months</param>
        private void SetREURValues(int ageMonths)
        {
            int ageBand = 0; // indexed for each age-group
            // The upper limits of the age bands are inclusive: up to 3, 6, 12, 24 and 36 months,
            // and everything older falls in the last band.
            if (ageMonths <= 3)
            {
                ageBand = 0;
            }
            else if (ageMonths <= 6)
            {
                ageBand = 1;
            }
            else if (ageMonths <= 12)
            {
                ageBand = 2;
            }
            else if (ageMonths <= 24)
            {
                ageBand = 3;
            }
            else if (ageMonths <= 36)
            {
                ageBand = 4;
            }
            else
            {
                ageBand = 5;
            }

            thisReurValues = new double[19];
            for (int f = 0; f < 19; f++)
            {
                // The middle index is the sum of the MicPosition and MicDirection enum values, so
                // those enum numbers must line up with the layout of the middle dimension of the
                // REURvalues table.
                thisReurValues[f] = NL3Constants.REURvalues[ageBand, (int)this.thisMicPosition + (int)this.thisMicDirection, f];
            }

        }

        /// <summary>
        /// The string representation of the REUR object.
        /// </summary>
        /// <returns>Tthe string representation of the REUR object.</returns>
        public override string ToString()
        {
            return string.Format("PredictedREUR\n MicPosition:\t{0}\n MicDirection:\t{1}\n REURFrequencies:\t{2}\n REURValues:\t{3}\n",
               this.MicPosition, this.MicDirection, string.Join(", ", this.REURFrequencies), string.Join(", ", this.REURValues));

        }
    }

    /// <summary>
    /// Contains methods and properties that enable the user to specify measured REUR
    /// <see cref="MeasuredREUR"/>.
    /// </summary>
    public class MeasuredREUR : REUR
    {
        /// <summary>
        /// Create a measured REUR (in dB) given the sound-field speech measurement
        /// and additional marameters specifying the microphone position and direction.
        /// </summary>
        /// <param name="measuredVal">Measured REUR at the 19 3rd-octave frequencies in dB</param>
        /// <param name="micPosition">Position of the mic.
        /// See <see cref="BRALAZA.MicPosition"/> Default: Head Surface.</param>
        /// <param name="micDirection">Microphone direction.
        /// See <see cref="BRALAZA.MicDirection"/> Default: Facing Front.</param>
        public MeasuredREUR(double[] measuredVal, MicPosition micPosition = MicPosition.HeadSurface,
            MicDirection micDirection = MicDirection.Front)
        {
            // A null array and an array whose length is not 19 are both rejected before anything
            // is stored.
            if (measuredVal == null || measuredVal.Length != 19)
            {
                throw new ApiException(ApiErrorCode.ReurArrayLengthInvalid, "Measured REUR values array must contain exactly 19 values corresponding to the 19 3rd-octave frequencies from 125 to 8000 Hz.");
            }

            thisReurValues = new double[19];
            // The values are copied, so later changes to the caller's array do not reach this
            // object.
            for (int i = 0; i < 19; i++)
                thisReurValues[i] = measuredVal[i];
            
            this.thisMicPosition = micPosition;
            this.thisMicDirection = micDirection;
        }

        /// <summary>
        /// The string representation of the measured REUR object.
        /// </summary>
        /// <returns>The string representation of the measured REUR object.</returns>
        public override string ToString()
        {
            return "MeasuredREUR\n REURFrequencies:\t[" + string.Join(", ", this.REURFrequencies) + "]\n REURValues:\t[" 
                + string.Join(", ", this.REURValues.Select(n => n.ToString("F1", System.Globalization.CultureInfo.InvariantCulture)))
                + "]\n";
        }
    }

    /// <summary>
    /// Contains methods and properties that enable the user to specify measured REUR
    /// per ANSI S3.5 (REUG)<see cref="MeasuredREUG"/>.
    /// </summary>
    public class MeasuredREUG : MeasuredREUR
    {
        /// <summary>
        /// Create a measured REUG (in dB) given the sound-field speech measurement
        /// and additional marameters specifying the microphone position and direction.
        /// </summary>
        /// <param name="measuredVal">Measured REUG at the 19 3rd-octave frequencies in dB</param>
        /// <param name="micPosition">Position of the mic.
        /// See <see cref="BRALAZA.MicPosition"/> Default: Head Surface.</param>
        /// <param name="micDirection">Microphone direction.
        /// See <see cref="BRALAZA.MicDirection"/> Default: Facing Front.</param>
        public MeasuredREUG(double[] measuredVal, MicPosition micPosition = MicPosition.HeadSurface,
            MicDirection micDirection = MicDirection.Front) : base(measuredVal, micPosition, micDirection)
        {

        }

        /// <summary>
        /// Retrieve measured REUG frequnecies (Hz)
        /// </summary>
        public double[] REUGFrequencies
        {
            get { return REURFrequencies; }
        }

        /// <summary>
        /// Retrieve measured REUG values (dB) 
        /// </summary>
        public double[] REUGValues
        {
            get { return REURValues; }
        }

        /// <summary>
        /// Get string representation of the measured REUG
        /// </summary>
        /// <returns>string representation of the measured REUG</returns>
        public override string ToString()
        {
            return "MeasuredREUG\n REUGFrequencies:\t[" + string.Join(", ", this.REUGFrequencies) + "]\n REUGValues:\t[" 
                + string.Join(", ", this.REUGValues.Select(n => n.ToString("F1", System.Globalization.CultureInfo.InvariantCulture)))
                + "]\n";
        }
    }


    /// <summary>
    /// Contains methods and properties that specify 
    /// Real-Ear to Coupler Difference <see cref="RECD"/>.
    /// </summary>
    public class RECD
    {
        private readonly double[] recdFrequencies = (double[])NL3Constants.ThobFrequencyValues.Clone();
        private protected double[] thisRecdValues = null;
        private protected Vent thisVent;
        private protected FittingDepth thisFittingDepth;
        private protected AidType thisAidType = AidType.BTE;
        private protected Tubing thisTubing = Tubing.ThinTube;
        private protected Earpiece thisEarpiece = Earpiece.OwnMold;

        /// <summary>
        /// Return the values of the RECD frequencies used for the object
        /// </summary>
        public double[] RECDFrequencies
        {
            get { return recdFrequencies; }
        }

        /// <summary>
        /// Return the RECD values at the 19 3rd-octave frequencies as a double array.
        /// These may be predicted or measured.
        /// </summary>
        public double[] RECDValues
        {
            get { return thisRecdValues ?? Array.Empty<double>(); }
        }

        /// <summary>
        /// Get the Tubing of the specified RECD
        /// </summary>
        public Tubing Tubing
        {
            get { return thisTubing; }
        }

        /// <summary>
        /// Get the Vent description
        /// </summary>
        public Vent Vent
        {
            get { return thisVent; }
        }

        /// <summary>
        /// Get the Fitting Depth associated with the RECD
        /// </summary>
        public FittingDepth FittingDepth
        {
            get { return thisFittingDepth; }
        }

        /// <summary>
        /// Retrieve the type of hearing aid
        /// </summary>
        public AidType AidType
        {
            get
            {
                return thisAidType;
            }
        }

        /// <summary>
        /// Earpiece description of the RECD object
        /// </summary>
        public Earpiece Earpiece
        {
            get
            {
                return thisEarpiece;
            }
        }
    }

    /// <summary>
    /// Returns a RECD calculated for a given user using stored model.
    /// </summary>
    public class PredictedRECD : RECD
    {
        private readonly User user;


        /// <summary>
        /// Create a predicted RECD model for a specific user.
        /// </summary>
        /// <param name="user">The user whose RECD is to be predicted.
        /// See <see cref="BRALAZA.User"/></param>
        /// <param name="tubing">Tubing associated. Default: Thin tube.
        /// See <see cref="Tubing"/></param>
        /// <param name="vent">The vent description. Default: Tight vent.
        /// See <see cref="Vent"/></param>
        /// <param name="fittingDepth">The fitting depth. Default:Standard.
        /// See <see cref="FittingDepth"/></param>
        /// <param name="aidType">The aid type. Default: BTE.
        /// See <see cref="AidType"/></param>
        /// <param name="earpiece">The earpiece description. Default: custom molded earhook <see cref="Earpiece"/></param>
        public PredictedRECD(User user, Tubing tubing = Tubing.ThinTube, Vent vent = Vent.Tight, FittingDepth fittingDepth = FittingDepth.Standard, AidType aidType = AidType.BTE, Earpiece earpiece = Earpiece.OwnMold)
        {
            this.user = user;
            this.thisTubing = tubing;
            this.thisVent = vent;
            this.thisFittingDepth = fittingDepth;
            this.thisAidType = aidType;
            this.thisEarpiece = earpiece;

            // The age is turned into total months, as in PredictedREUR.
            int ageMonths = user.AgeYears * 12 + user.AgeMonths;
            SetRECDValues(ageMonths);
        }


        /// <summary>
        /// Set the predicted RECD values
        /// </summary>
        /// <param name="ageMonths">Age in months</param>
        private void SetRECDValues(int ageMonths)
        {
            // Set the RECD values.
            this.thisRecdValues = new double[19];
            for (int i = 0; i < 19; i++)
            {
                // An age of 0 months is raised to 1, so that log10 stays finite. Because the
                // variable itself is changed, the gender test below also sees 1.
                if (ageMonths == 0)
                {
                    ageMonths = 1;
                }
                // A logistic blend between the baby and adult RECD on a log-age scale. The weight
                // on the baby value is 1 / (1 + exp(2.558 * (log10(months) - 1.461))). It is one
                // half at about 28.9 months (10^1.461) and tends towards the adult value at older
                // ages.
                this.thisRecdValues[i] = NL3Constants.RECD_AdultValues[i] + (NL3Constants.RECD_BabyValues[i] - NL3Constants.RECD_AdultValues[i]) / (1 + Math.Exp(2.558 * (
                   Math.Log10((double)ageMonths) - 1.461)));
                if (thisEarpiece == Earpiece.FoamTip)
                {
                    this.thisRecdValues[i] -= NL3Constants.RECD_MoldFoamValues[i];
                }
                // Under 180 months (15 years) the correction is a flat 0.4 dB. From 180 months up
                // it rises with the frequency index, from -0.21 at index 0 to 1.41 at index 18.
                double gendercorr;
                if (ageMonths < 180)
                { // 15 yrs
                    gendercorr = 0.4;
                }
                else
                {
                    gendercorr = -0.21 + 0.09 * (double)i;
                }
                // Males subtract the correction and females add it. Any other gender leaves the
                // value unchanged.
                if (user.Gender == Gender.Male)  // Male
                {
                    this.thisRecdValues[i] -= gendercorr;
                }
                else if (user.Gender == Gender.Female) // Female
                {
                    this.thisRecdValues[i] += gendercorr;
                }

                // Deep fitting adds 3 dB and shallow fitting subtracts 3 dB. Standard fitting adds
                // nothing.
                if (this.thisFittingDepth == FittingDepth.Deep)
                {
                    this.thisRecdValues[i] += 3.0;
                }
                else if (this.thisFittingDepth == FittingDepth.Shallow)
                {
                    this.thisRecdValues[i] -= 3.0;
                }

                // The rows of TubingValues and VentOutValues are selected by the integer values of
                // the Tubing and Vent enums, so those enums must match the row order of the
                // tables.
                if (this.thisEarpiece == Earpiece.OwnMold)
                {
                    // only for custom earpieces
                    this.thisRecdValues[i] += (NL3Constants.TubingValues[(int)this.thisTubing, i] + NL3Constants.VentOutValues[(int)this.thisVent, i]);
                }
                // Convert to ear-simulator values
                this.thisRecdValues[i] += NL3Constants.RECD_H1H2Values[i];
            }
        }

        /// <summary>
        /// Returns a stringy representation of the Predicted RECD object
        /// </summary>
        /// <returns>String representation of the Predicted RECD object</returns>
        public override string ToString()
        {
            return string.Format("PredictedRECD\n Tubing:\t{0}\n Vent:\t\t{1}\n FittingDepth:\t{2}\n RECDFrequencies:\t{3}\n RECDValues:\t{4}\n",
                this.Tubing, this.Vent, this.FittingDepth, string.Join(", ", this.RECDFrequencies),
                string.Join(", ", this.RECDValues.Select(n => n.ToString("F1", System.Globalization.CultureInfo.InvariantCulture))));
        }
    }

    /// <summary>
    /// Returns a measured RECD.
    /// </summary>
    public class MeasuredRECD : RECD
    {
        private readonly Coupler coupler;

        /// <summary>
        /// Creates the measured RECD model.
        /// </summary>
        /// <param name="measuredVal">The measured RECD values at the RECD frequency values</param>
        /// <param name="coupler">The type of coupler.
        /// <see cref="Coupler"/></param>
        /// <param name="tubing">Tubing associated. Default: Thin tube.
        /// See <see cref="Tubing"/></param>
        /// <param name="vent">The vent description. Default: Tight vent.
        /// See <see cref="Vent"/></param>
        /// <param name="fittingDepth">The fitting depth. Default:Standard.
        /// See <see cref="FittingDepth"/></param>
        /// <param name="aidType">The aid type. Default: BTE.
        /// See <see cref="AidType"/></param>
        /// <param name="earpiece">The earpiece description. Default: custom molded earhook <see cref="Earpiece"/></param>
        public MeasuredRECD(double[] measuredVal, Coupler coupler = Coupler.HA1, Tubing tubing = Tubing.ThinTube,
            Vent vent = Vent.Tight, FittingDepth fittingDepth = FittingDepth.Standard, AidType aidType = AidType.BTE, Earpiece earpiece = Earpiece.OwnMold)
        {
            if (measuredVal == null || measuredVal.Length != 19)
            {
                throw new ApiException(ApiErrorCode.RecdArrayLengthInvalid, "Measured RECD values array must contain exactly 19 values corresponding to the 19 3rd-octave frequencies from 125 to 8000 Hz.");
            }

            this.coupler = coupler;

            thisRecdValues = new double[19];
            for (int i = 0; i < 19; i++)
            {
                thisRecdValues[i] = measuredVal[i];
                // An HA-2 measurement is put on the HA-1 basis by adding RECD_H1H2Values. HA-1
                // values are stored as given.
                if (this.coupler == Coupler.HA2)
                {
                    // Convert from HA-2 to HA-1
                    thisRecdValues[i] += NL3Constants.RECD_H1H2Values[i];
                }
            }

            this.thisTubing = tubing;
            this.thisVent = vent;
            this.thisFittingDepth = fittingDepth;
            this.thisAidType = aidType;
            this.thisEarpiece = earpiece;
        }

        /// <summary>
        /// Retrieve the coupler type
        /// </summary>
        public Coupler Coupler
        {
            get { return this.coupler; }
        }

        /// <summary>
        /// Returns string interpretation of the measured RECD
        /// </summary>
        /// <returns>The string representation of the measured RECD</returns>
        public override string ToString()
        {
            return string.Format("MeasuredRECD\n Coupler:\t{0}\n RECDFrequencies:\t[{1}]\n RECDValues:\t[{2}]\n",
                this.Coupler, string.Join(", ", this.RECDFrequencies),
                string.Join(", ", this.RECDValues.Select(n => n.ToString("F1", System.Globalization.CultureInfo.InvariantCulture))));
        }
    }

    /// <summary>
    /// This class is the base class for a no-hearing-aid and a hearing-aid device.
    /// Parent of BRALAZA.NoDevice and BRALAZA.HearingAid.
    /// </summary>
    public class Device
    {
        private protected bool aided = false;
        
        /// <summary>
        /// Get aided status
        /// </summary>
        public bool IsHearingAid
        {
            get
            {
                return this.aided;
            }
        }
    }

    /// <summary>
    /// This class implements the unaided condition (no hearing aid).
    /// </summary>
    public class NoDevice : Device
    {
        /// <summary>
        /// Creates the unaided device.
        /// </summary>
        public NoDevice()
        {
            this.aided = false;
        }
    }

    /// <summary>
    /// This class implements a hearing aid device with or without limiting.
    /// </summary>
    public class HearingAid : Device
    {
        private Limiting limiting;
        /// <summary>
        /// The number of channels is limited to 2 to 18, so the band edges derived from it always
        /// fit within the 19-slot arrays.
        /// </summary>
        private int limitingChannels = 18;
        private double[] bwc = new double[19];
        private double[] crossOverFreqs = new double[19];
        private double[] uct = new double[19];
        private double[] ct = new double[19];

        /// <summary>
        /// This method creates the hearing aid object with
        /// default limiting set to None and channels set to 18.
        /// </summary>
        /// <param name="limiting">Select Limiting on (<see cref="Limiting.UCL"/>)
        /// or Off (<see cref="Limiting.None"/> (default))</param>
        /// <param name="limitingChannels">Select the number of limiting channels if limiting is On</param>
        public HearingAid(Limiting limiting = Limiting.None, int limitingChannels = 18)
        {
            if (limitingChannels < 2 || limitingChannels > 18)
            {
                throw new ApiException(ApiErrorCode.InvalidLimitingChannels, "limitingChannels Number of limiting channels must be between 2 and 18 inclusive.");
            }

            this.aided = true;
            this.limiting = limiting;
            this.limitingChannels = limitingChannels;

            // The order matters: setBWC reads crossOverFreqs, so the crossover frequencies have to
            // be worked out first.
            calcCrossOverFrequencies();
            setBWC();
        }

        /// <summary>
        /// This method calculates the cross over frequencies given the
        /// number of channels for the hearing aid outputs.
        /// </summary>
        private void calcCrossOverFrequencies()
        {
            // The crossovers are spaced geometrically between sqrt(20000) ≈ 141.4 and
            // sqrt(80000000) ≈ 8944.3, with N equal ratios. For 18 channels the ratio is (8944.3 /
            // 141.4)^(1/18) ≈ 1.259, which makes the first crossover about 178 Hz.
            double rootcf0 = Math.Sqrt(20000); // 141.422
            double ratio = Math.Pow((Math.Sqrt(80000000) / rootcf0), 1.0 / this.LimitingChannels);
            // Only slots 1 to N-1 are written. Slot 0 stays 0, and setBWC sets it again as the
            // lower edge of the first band.
            for (int i = 1; i < this.LimitingChannels; i++) //0 excluded due to LF requirement
            {
                crossOverFreqs[i] = rootcf0 * (Math.Pow(ratio, i));
            }
        }

        /// <summary>
        /// This method sets the Broad-band Correction factor
        /// after identifying the bands of interest to the 1/3rd-octave
        /// bands in the frequency region.
        /// </summary>
        private void setBWC()
        {
            double[] inBands = new double[19];
            double[] channelPower = new double[19];
            double[] bandPower = new double[19];


            // Channel i covers the range from inBands[i-1] to inBands[i], starting at 0 Hz and
            // ending at 10 kHz.
            inBands[0] = 0.0; // lower edge of the first band
            if (this.LimitingChannels != 1)
                for (int i = 1; i < this.LimitingChannels; i++)
                {
                    inBands[i] = crossOverFreqs[i];
                }
            inBands[this.LimitingChannels] = 10000.0; // Fh = 10kHz
            for (int i = 0; i < 19; i++)
            {
                // The spectrum levels in SValues are converted from dB to linear power so that
                // they can be summed.
                bandPower[i] = Math.Pow(10.0, NL3Constants.SValues[i] / 10.0);
            }
            for (int i = 1; i <= this.LimitingChannels; i++)
            {
                channelPower[i] = 0.0;
                for (int j = 0; j < 19; j++)
                {
                    // The edges of third-octave band j lie half a third-octave either side of 125
                    // * 2^(j/3). For j = 0 that is about 111.4 to 140.3 Hz.
                    double Fhi = 125.0 * Math.Pow(2, j / 3.0) * Math.Pow(2, 1.0 / 6);
                    double Flo = 125.0 * Math.Pow(2, j / 3.0) / Math.Pow(2, 1.0 / 6);
                    // Each third-octave band's power is weighted by the fraction of its width that
                    // lies inside the channel, so a band split by a crossover is shared between
                    // the two channels it straddles.
                    channelPower[i] += bandPower[j] * (Math.Max(0.0, Math.Min(Fhi, inBands[i]) - Math.Max(Flo, inBands[i - 1]))
                        / (Fhi - Flo));
                }
                for (int j = 0; j < 19; j++)
                {
                    // Every third-octave centre frequency that lies in the half-open range [lower
                    // edge, upper edge) is given the correction of that channel. The centre
                    // frequencies used are those in ThobFrequencyValues.
                    if (inBands[i - 1] <= NL3Constants.ThobFrequencyValues[j] && inBands[i] > NL3Constants.ThobFrequencyValues[j])
                    {
                        // The correction is 70 dB minus the channel's summed power in dB. A
                        // channel carrying more of the reference spectrum gets a smaller
                        // correction.
                        bwc[j] = 70.0 - 10.0 * Math.Log10(channelPower[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Computes the Uncorrected compression threshold from
        /// WBCT computed using the LTASS reference signal.
        /// </summary>
        /// <param name="WBCT">Wide band compression threshold computed
        /// using LTASS reference signal</param>
        /// <param name="inputSignalType">Input signal</param>
        internal void calculateCompressionThresholds(double WBCT, InputSignalType inputSignalType)
        {
            // now based on the condition either set it to uct[i] + bwc or uct[i] + cf[i]
            for (int i = 0; i < 19; i++)
            {
                // uct removes the band correction from the wideband threshold. For long-term
                // speech, ct adds that correction back, so ct ends up equal to WBCT. For other
                // inputs, the constant CF is added instead.
                uct[i] = WBCT - BWC[i];
                if (inputSignalType == InputSignalType.LongSpeechSpectrum)
                {
                    ct[i] = uct[i] + BWC[i];
                }
                else
                { // either speech or MPO tone
                    ct[i] = uct[i] + NL3Constants.CF;
                }

                // Results within half a dB of zero are set to exactly 0.
                if (ct[i] > -0.5 && ct[i] < 0.5)
                {
                    ct[i] = 0.0;
                }
            }
        }

        /// <summary>
        /// Get or set the limiting mode
        /// </summary>
        public Limiting Limiting
        {
            get
            {
                return limiting;
            }

            set
            {
                limiting = value;
            }
        }


        /// <summary>
        /// Get or set the number of limiting channels
        /// </summary>
        public int LimitingChannels
        {
            get
            {
                return limitingChannels;
            }

            set
            {
                if (value < 2 || value > 18)
                {
                    throw new ApiException(ApiErrorCode.InvalidLimitingChannels, "LimitingChannels Number of limiting channels must be between 2 and 18 inclusive.");
                }

                limitingChannels = value;

                // Reset the crossoverfreqs and bwc
                calcCrossOverFrequencies();
                // The band corrections depend on the crossovers, so every change to the number of
                // channels recomputes both, crossovers first.
                setBWC();
            }
        }

        /// <summary>
        /// Returns the broad-band correction factors (used
        /// for computing compression thresholds based on the input signal)
        /// </summary>
        internal double[] BWC
        {
            get { return bwc; }
        }

        /// <summary>
        /// Returns the uncorrected compression thresholds based on the input windowed signal
        /// </summary>
        internal double[] UCT
        {
            get { return uct; }
        }

        /// <summary>
        /// Returns the compression thresholds based on the input windowed signal
        /// </summary>
        internal double[] CT
        {
            get { return ct; }
        }

        /// <summary>
        /// Returns the string representation of the hearing aid based on limiting
        /// and the number of limiting channels.
        /// </summary>
        /// <returns>String representation of the hearing aid.</returns>
        public override string ToString()
        {
            return string.Format("HearingAid\n    Limiting:\t\t{0}\n    LimitingChannels:\t{1}\n",
                this.Limiting, this.LimitingChannels);
        }

    }
}
