/*
 * Runs the screening matrix of a ScreeningVRATestViewModel. Activate builds Cells from the
 * screening settings and gives each cell a random place (SeqIndex) in the presentation order.
 * PresentSignal starts or stops one cell's trial by setting the test's frequency and level and one
 * of its two signal flags, and a stopped cell leaves the order with SeqIndex -1. Whether cells are
 * hidden depends on IsFreehand and on the test's IsDoubleBlind; the IsFreehand setter and a
 * PropertyChanged handler on the test keep this up to date. With no cells built,
 * PresentSignal(true, null) finds nothing and returns.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Modules.VROAModule.ViewModels.Setup;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule.ViewModels
{
    /// <summary>
    /// The screening matrix: one cell per screened frequency (and "N" for a no-sound trial), presented in a
    /// random order at the screening level; in freehand mode the tester picks any cell and level.
    /// </summary>
    public class VRAScreeningControl : PropertyChangeHelper
    {
        private readonly ScreeningVRATestViewModel m_test;
        private readonly Random m_random = new Random();
        private ScreeningMatrixCell m_current;
        private bool m_isFreehand;

        public VRAScreeningControl(ScreeningVRATestViewModel test)
        {
            m_test = test;
            // Keeps each cell's IsHidden up to date when the test's IsDoubleBlind changes.
            m_test.PropertyChanged += OnTestPropertyChanged;
            // Clicking the cell whose trial is running stops it (test false). Clicking any other
            // cell, or the same cell while nothing is presented, starts that cell's trial.
            CellCommand = new GenericManualCommand<ScreeningMatrixCell>(c => PresentSignal(!(m_current == c && IsPresenting), c));
        }

        public ObservableCollection<ScreeningMatrixCell> Cells { get; } = new ObservableCollection<ScreeningMatrixCell>();

        public GenericManualCommand<ScreeningMatrixCell> CellCommand { get; }

        public bool IsFreehand
        {
            get => m_isFreehand;
            set
            {
                // SetProperty returns whether the value changed, so the cells are only touched on
                // a real change.
                if (SetProperty(value, ref m_isFreehand))
                {
                    foreach (var cell in Cells)
                    {
                        cell.IsFreehand = value;
                        // A cell is hidden only outside freehand mode while the test is
                        // double-blind.
                        cell.IsHidden = !value && m_test.IsDoubleBlind;
                    }
                }
            }
        }

        private VRAScreeningSettings Settings => m_test.ScreeningSettings;

        /// <summary>
        /// A no-sound trial counts as presenting, so CellCommand's toggle also stops the "N" cell.
        /// </summary>
        private bool IsPresenting => m_test.IsSignalPresented || m_test.IsNoSoundSignalPresented;

        /// <summary>Builds the matrix with a new random order.</summary>
        public void Activate()
        {
            Cells.Clear();
            var frequencies = Settings.Frequencies.ToList();
            if (Settings.IncludeNoSoundTrial)
            {
                // Frequency 0 marks the no-sound cell. PresentSignal reads 0 as "no tone" and uses
                // the no-sound flag for it.
                frequencies.Add(0);
            }
            // Each index gets a random sort key, so order is a shuffled list of indices, and a
            // cell's SeqIndex is where its own index sits in that list. Example: four cells and
            // order [2, 0, 3, 1] give cell 2 SeqIndex 0 (presented first) and cell 0 SeqIndex 1.
            var order = frequencies.Select((f, i) => i).OrderBy(i => m_random.Next()).ToList();
            for (int i = 0; i < frequencies.Count; i++)
            {
                Cells.Add(new ScreeningMatrixCell { Frequency = frequencies[i], IsFreehand = IsFreehand, IsHidden = !IsFreehand && m_test.IsDoubleBlind, SeqIndex = order.IndexOf(i) });
            }
            m_current = null;
        }

        public void Deactivate()
        {
            // Stops any running signal. If no cell is current, PresentSignal returns at once.
            PresentSignal(false, null);
            m_current = null;
        }

        /// <summary>
        /// test true starts the trial of the given cell (none given: the next one of the order), false ends the
        /// current trial and takes its cell out of the order.
        /// </summary>
        public void PresentSignal(bool test, object arg)
        {
            if (test)
            {
                // Without a cell argument, the next trial is the remaining cell with the lowest
                // SeqIndex. Cells already presented hold -1 and are skipped, so nothing starts
                // once all have been used.
                m_current = arg as ScreeningMatrixCell ?? Cells.Where(c => c.SeqIndex >= 0).OrderBy(c => c.SeqIndex).FirstOrDefault();
                if (m_current == null)
                {
                    return;
                }
                foreach (var cell in Cells)
                {
                    cell.IsSelected = cell == m_current;
                }
                // The no-sound cell leaves the test's frequency as it was.
                if (m_current.Frequency != 0)
                {
                    m_test.Frequency = m_current.Frequency;
                }
                // Freehand mode keeps the level the tester set; otherwise every trial plays at the
                // screening level.
                if (!IsFreehand)
                {
                    m_test.Level = Settings.Level;
                }
            }
            else if (m_current == null)
            {
                return;
            }

            if (m_current.Frequency == 0)
            {
                m_test.IsNoSoundSignalPresented = test;
            }
            else
            {
                m_test.IsSignalPresented = test;
            }

            if (!test)
            {
                // This takes the cell out of the automatic order only. A cell passed explicitly,
                // as CellCommand does, can still be started again.
                m_current.SeqIndex = -1;
            }
        }

        private void OnTestPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ScreeningVRATestViewModel.IsDoubleBlind))
            {
                foreach (var cell in Cells)
                {
                    cell.IsHidden = !IsFreehand && m_test.IsDoubleBlind;
                }
            }
        }
    }
}
