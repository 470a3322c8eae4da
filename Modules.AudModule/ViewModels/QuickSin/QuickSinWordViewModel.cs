/*
 * Represents one word of a sentence, holding its text, its position and whether it can be scored,
 * and keeps IsScored in step with the sentence data's stored score for that position. Setting
 * SentenceData hands OnSentenceDataPropertyChanged to ReplaceProperty and recomputes IsScored when
 * a change is reported. Later "ScoreMask" changes on the sentence data refresh it again.
 */
namespace Modules.AudModule.ViewModels.QuickSin
{
    using System.ComponentModel;
    using Common.Data.Aud.QuickSin;
    using Seldavex.MvvmTools.Helpers.Implementations;

    public class QuickSinWordViewModel : PropertyChangeHelper
    {
        public QuickSinWordViewModel(string text, int index, bool isScoreable, QuickSinSentenceData sentenceData)
        {
            Text = text;
            Index = index;
            IsScoreable = isScoreable;
            // Assigned last so that Index is already set when the SentenceData setter calls
            // GetScore(Index).
            SentenceData = sentenceData;
        }

        private QuickSinSentenceData m_sentenceData;

        public string Text { get; set; }

        public int Index { get; set; }

        public bool IsScoreable { get; set; }

        private bool m_isScored;
        public virtual bool IsScored
        {
            get { return m_isScored; }

            set { SetProperty(value, ref m_isScored); }
        }

        public QuickSinSentenceData SentenceData
        {
            get { return m_sentenceData; }
            set
            {
                if (ReplaceProperty(value, ref m_sentenceData, OnSentenceDataPropertyChanged))
                {
                    // A null sentence data yields false.
                    IsScored = m_sentenceData != null && m_sentenceData.GetScore(Index);
                }
            }
        }

        private void OnSentenceDataPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only changes to the score mask affect this word; other property changes are ignored.
            if (args.PropertyName == "ScoreMask")
            {
                IsScored = m_sentenceData.GetScore(Index);
            }
        }
    }
}
