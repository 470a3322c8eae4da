/*
 * Holds the client details of a fitting, each raising change notices through SetProperty.
 * DateOfBirth and FittingAge are separate fields, so setting one leaves the other unchanged.
 * FittingAgeExtensions.ToDateOfBirth can derive a birth date from an age choice when the two need
 * to agree.
 */
using System;
using Common.Config.TestSettings.Rem.Fitting.Enum;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Config.TestSettings.Rem.Fitting
{
    public class FittingClientSettings : PropertyChangeHelper
    {
        /// <summary>
        /// Holds DateTime.MinValue until it is set.
        /// </summary>
        private DateTime m_dateOfBirth;
        private FittingAge m_fittingAge;
        private HearingAidExperience m_hearingAidExperience;
        private FittingLanguage m_languageType;
        private Gender m_gender;

        public DateTime DateOfBirth
        {
            get => m_dateOfBirth;
            set => SetProperty(value, ref m_dateOfBirth);
        }

        public FittingAge FittingAge
        {
            get => m_fittingAge;
            set => SetProperty(value, ref m_fittingAge);
        }

        public HearingAidExperience HearingAidExperience
        {
            get => m_hearingAidExperience;
            set => SetProperty(value, ref m_hearingAidExperience);
        }

        public FittingLanguage LanguageType
        {
            get => m_languageType;
            set => SetProperty(value, ref m_languageType);
        }

        public Gender Gender
        {
            get => m_gender;
            set => SetProperty(value, ref m_gender);
        }
    }
}
