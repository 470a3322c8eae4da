using System;
using System.Windows;

namespace Modules.AudModule.Views.Tone
{
    /// <summary>The patient audiogram window; its view model is disposed when it closes.</summary>
    public partial class PatientAudiogramView : Window
    {
        public PatientAudiogramView()
        {
            InitializeComponent();
            Closed += (sender, args) => (DataContext as IDisposable)?.Dispose();
        }
    }
}
