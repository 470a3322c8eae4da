/*
 * Holds one cell of a screening matrix as a bindable object: a frequency, hidden, selected and
 * freehand flags, and a Label text derived from them. Setting Frequency, IsHidden or IsFreehand to
 * a new value also raises a change for Label, so bound views refresh the text without a separate
 * call.
 */
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule.ViewModels
{
    public class ScreeningMatrixCell : PropertyChangeHelper
    {
        private int m_frequency;
        private bool m_isHidden;
        private bool m_isSelected;

        public int Frequency
        {
            get => m_frequency;
            set
            {
                if (SetProperty(value, ref m_frequency))
                {
                    OnPropertyChanged(nameof(Label));
                }
            }
        }

        public bool IsHidden
        {
            get => m_isHidden;
            set
            {
                if (SetProperty(value, ref m_isHidden))
                {
                    OnPropertyChanged(nameof(Label), nameof(IsSelected));
                }
            }
        }

        public bool IsSelected
        {
            get => m_isSelected;
            set => SetProperty(value, ref m_isSelected);
        }

        private bool m_isFreehand;

        public bool IsFreehand
        {
            get => m_isFreehand;
            set
            {
                if (SetProperty(value, ref m_isFreehand))
                {
                    OnPropertyChanged(nameof(Label));
                }
            }
        }

        /// <summary>
        /// Freehand takes precedence over hidden, so a hidden freehand cell still shows its
        /// converted value. Otherwise a hidden cell shows "?", zero shows "N", and other values
        /// show whole thousands by integer division, so 1500 gives "1".
        /// </summary>
        public string Label => IsFreehand ? KiloValueConverter.Convert(Frequency, 1000, false) :
            !IsHidden ? Frequency == 0 ? "N" : (Frequency / 1000).ToString() : "?";

        internal int SeqIndex { get; set; } = -1;
    }
}
