/*
 * Wraps one curve's data for a graph. Ear side and text are read from the data, while colour and
 * highlight are settable properties that raise change notices.
 */
using System.Linq;
using System.Windows.Media;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram
{
    /// <summary>One audiogram curve as a graph draws it: its points, colour (red right, blue left unless set) and highlight.</summary>
    public class AudiogramCurveViewModel : PropertyChangeHelper
    {
        private Color? m_color;
        private bool m_isHighlighted;

        public AudiogramCurveViewModel(AudiometryCurveData curveData, AudSettings audSettings, AudiometryViewSettings viewSettings = null)
        {
            CurveData = curveData;
        }

        public AudiometryCurveData CurveData { get; }

        public Earside Earside => CurveData.Earside;

        public Color? Color
        {
            get { return m_color; }
            // Brush is derived from Color, so its change is raised too, letting bound drawings
            // recolour.
            set { SetProperty(value, ref m_color, () => OnPropertyChanged(nameof(Brush))); }
        }

        /// <summary>
        /// Each read makes a new brush. With no colour set, Binaural or any other side falls back
        /// to black.
        /// </summary>
        public Brush Brush => new SolidColorBrush(Color ?? (Earside == Earside.Right ? Colors.Red : Earside == Earside.Left ? Colors.Blue : Colors.Black));

        public bool IsHighlighted
        {
            get { return m_isHighlighted; }
            set { SetProperty(value, ref m_isHighlighted); }
        }

        /// <summary>
        /// Points are sorted by frequency, giving text such as "… : 1000 Hz 20 dB, 2000 Hz 35 dB".
        /// </summary>
        public string Text => CurveData.Earside + " " + CurveData.ThresholdType + " " + CurveData.TransducerType + ": "
            + string.Join(", ", CurveData.OrderBy(p => p.Frequency).Select(p => p.Frequency + " Hz " + p.Level + " dB"));
    }
}
