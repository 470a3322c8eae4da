/*
 * Represents one past session as an overlay. It turns the session's curve data for one test into
 * legend entries, each wrapping an audiogram curve, and exposes shown, preview, visible and
 * highlighted flags for the view. IsVisible is derived from IsShown or IsPreview, and its change
 * notices are what the owner listens to in order to add or remove the curves. The session's
 * CollectionChanged event keeps the curves in step with the data until Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.BaseModule.ViewModels.Aud
{
public class AudiometrySessionOverlayViewModel : PropertyChangeHelper, IDisposable
{
    private readonly ISession m_session;
    private readonly TestId m_testId;
    private readonly AudSettings m_audSettings;

    private bool m_isShown;
    private bool m_isPreview;
    private bool m_isVisible;
    private bool m_isHighlighted;

    private Color? m_overrideColor;
    private readonly List<AudiogramLegendViewModel> m_curves = new List<AudiogramLegendViewModel>();
    private bool m_copyToCurrentVisible = true;

    public AudiometrySessionOverlayViewModel(ISession session, TestId testId, AudSettings audSettings, Action<ISession> copyToCurrent)
    {
        m_session = session;
        m_testId = testId;
        m_audSettings = audSettings;
        UpdateCurves();
        // Without a callback the copy button is hidden and CopyToCurrentCommand stays null.
        if (copyToCurrent == null) CopyToCurrentVisible = false;
        else
        {
            CopyToCurrentCommand = new ManualCommand(() => copyToCurrent(m_session));
        }

        m_session.CollectionChanged += OnSessionCollectionChanged;
    }

    /// <summary>
    /// Rebuilds from scratch and replaces the previous legend entries.
    /// </summary>
    protected void UpdateCurves()
    {
        m_curves.Clear();
        foreach (var dataSet in m_session.Where(d => d.TestId == m_testId))
        {
            if (dataSet is AudiometryDataSet audiometryDataSet)
            {
                foreach (var data in audiometryDataSet)
                {
                    // One legend entry per curve data; during construction no override is set yet,
                    // so curves start gray until OverrideColor is assigned.
                    m_curves.Add(new AudiogramLegendViewModel(new AudiogramCurveViewModel(data, m_audSettings) {Color = m_overrideColor ?? Colors.Gray}));
                }
            }
        }
    }

    private void OnSessionCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
        // Any change rebuilds the curves; a visible overlay is hidden and shown again so the
        // controller swaps its old curves for the new ones.
        var isVisible = IsVisible;
        IsVisible = false;
        UpdateCurves();
        OnPropertyChanged(nameof(Curves));
        IsVisible = isVisible;
    }

    #region Properties
    /// <summary>
    /// Date and time of the session, both in short format for the current culture.
    /// </summary>
    public string Title => m_session.CreationDate.ToShortDateString() + " " + m_session.CreationDate.ToShortTimeString();
    public bool IsShown
    {
        get => m_isShown;
        set
        {
            if (SetProperty(value, ref m_isShown))
            {
                // Visible is shown OR preview; for example, shown false with preview true keeps
                // the overlay visible.
                IsVisible = m_isShown || m_isPreview;
            }
        }
    }

    public bool IsPreview
    {
        get => m_isPreview;
        set
        {
            if (SetProperty(value, ref m_isPreview))
            {
                // Previewing also highlights the curves, and ending the preview removes the
                // highlight even if the session stays shown.
                if (m_isPreview)
                {
                    IsVisible = m_isShown || m_isPreview;
                    IsHighlighted = true;
                }
                else
                {
                    IsVisible = m_isShown || m_isPreview;
                    IsHighlighted = false;
                }
            }
        }
    }

    public bool IsVisible
    {
        get => m_isVisible;
        set
        {
            // Only a real change raises PropertyChanged, which the controller uses to add or
            // remove this overlay's curves.
            SetProperty(value, ref m_isVisible);
        }
    }

    public bool IsHighlighted
    {
        get => m_isHighlighted;
        set
        {
            SetProperty(value, ref m_isHighlighted);
        }
    }

    public bool CopyToCurrentVisible
    {
        get => m_copyToCurrentVisible; 
        set => SetProperty(value, ref m_copyToCurrentVisible);
    }

    public IEnumerable<AudiogramLegendViewModel> Curves => m_curves;

    public Color? OverrideColor
    {
        get => m_overrideColor;
        set
        {
            // An equal value returns without notice; a new one recolours the existing curves, and
            // curves built later take it up in UpdateCurves.
            if (m_overrideColor == value) return;
            m_overrideColor = value;
            foreach (var curve in m_curves)
            {
                curve.AudiogramCurveViewModel.Color = m_overrideColor;
            }

            OnPropertyChanged(nameof(OverrideColor));
        }
    }

    /// <summary>
    /// Callback that takes a flag and a second argument it ignores; passing true shows and
    /// highlights the overlay.
    /// </summary>
    public Action<bool, object> PreviewSession => (isPreview, _) => IsPreview = isPreview;

    public ICommand CopyToCurrentCommand { get; }
    #endregion

    public void Dispose()
    {
        // Unsubscribing stops session changes from rebuilding the curves of a discarded overlay.
        if (m_session == null) return;
        m_session.CollectionChanged -= OnSessionCollectionChanged;
    }
}
}
