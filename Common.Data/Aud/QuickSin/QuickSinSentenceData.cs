using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Aud.QuickSin
{
    /// <summary>One sentence of a speech-in-noise test: bit i of ScoreMask tells whether word i was repeated right.</summary>
    public class QuickSinSentenceData : PropertyChangeHelper
    {
        private int m_scoreMask;

        public int ScoreMask
        {
            get { return m_scoreMask; }
            set { SetProperty(value, ref m_scoreMask); }
        }

        public bool GetScore(int index)
        {
            return (m_scoreMask & (1 << index)) != 0;
        }
    }
}
