/*
 * Holds one table column for a frequency, ear side and transducer. The column is a list of level
 * cells, and each cell keeps a list of result slots, where slot n means the same trial step in
 * every cell. Points are fed in creation order through AddLogPoint. It either writes into the
 * current slots or first opens a new slot in every cell, and m_lastResult carries the previous
 * point between calls to make that choice. MinimumResult follows the lowest level that got a
 * response. DeleteLastPoint removes the newest scored point from the parent's log data and rewinds
 * this state.
 */
using Common.Interfaces.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Seldavex.MvvmTools.Collections;
using Common.Lib.Tools;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule.ViewModels
{
    public class LoggingColumnViewModel : PropertyChangeHelper
    {
        private VRALoggingViewModel m_loggingVm;
        private ObservableCollection<LoggingCellViewModel> m_cells = new ObservableCollection<LoggingCellViewModel>();
        /// <summary>
        /// The level and result of the point most recently added or updated. It is null after Clear
        /// or Build, and when no scored points remain.
        /// </summary>
        private (double Level, VRAResult Result)? m_lastResult;

        public LoggingColumnViewModel(VRALoggingViewModel loggingVm, int frequency, Earside earside, TransducerType transducerType)
        {
            m_loggingVm = loggingVm;
            Frequency = frequency;
            Earside = earside;
            TransducerType = transducerType;
        }

        public int Frequency { get; }
        public Earside Earside { get; }
        public TransducerType TransducerType { get; }
        public ObservableCollection<LoggingCellViewModel> Cells => m_cells;

        private double? m_minimumResult;

        public double? MinimumResult
        {
            get => m_minimumResult;
            set => SetProperty(value, ref m_minimumResult);
        }

        public void Clear()
        {
            m_cells.Clear();
            m_lastResult = null;
        }

        public bool HasResults => Cells.Any() && Cells.FirstOrDefault(c => c.HasResults) != null;

        /// <summary>
        /// True once any cell has a slot, even an empty one.
        /// </summary>
        public bool HasAny => Cells.Any(c => c.VRAResults.Any());

        public LoggingCellViewModel FindCell(double level)
        {
            // Both sides are rounded to whole numbers, so 34.6 and 35.2 both find the cell for 35.
            var l = Math.Round(level);
            return m_cells.FirstOrDefault(c => (l == Math.Round(c.Level)));
        }

        public LoggingCellViewModel AddCell(double level)
        {
            // A new cell gets as many slots as the first existing cell, so slot indexes stay
            // aligned across cells.
            var existentCell = m_cells.FirstOrDefault();

            var cell = new LoggingCellViewModel(this, level);

            if (existentCell != null)
            {
                cell.Resize(existentCell.VRAResults.Count);
            }

            m_cells.AddSorted(cell);

            return cell;
        }

        public void EnsureCells(double level)
        {
            // The match is exact, unlike FindCell, which rounds. The table passes already rounded
            // levels here.
            if (!Cells.Any(c => c.Level == level))
            {
                AddCell(level);
            }
        }

        public void EnsureCells(IEnumerable<double> levels)
        {
            foreach (var level in levels)
            {
                if (!Cells.Any(c => c.Level == level))
                {
                    AddCell(level);
                }
            }
        }

        public void Build(IEnumerable<VRAPoint> points)
        {
            Cells.Clear();
            m_lastResult = null;
            BuildCells(points);
            UpdateMinResult();
        }

        /// <summary>
        /// Creating cells for every level first keeps empty rows in the column before the points
        /// are replayed.
        /// </summary>
        public void Build(IEnumerable<double> levels, IEnumerable<VRAPoint> points)
        {
            Cells.Clear();
            m_lastResult = null;
            foreach (var level in levels)
            {
                AddCell(level);
            }
            BuildCells(points);
            UpdateMinResult();
        }

        public void BuildCells(IEnumerable<VRAPoint> points)
        {
            if (points == null)
            {
                return;
            }

            foreach (var point in points)
            {
                AddLogPoint(point);
            }
        }

        public void AddLogPoint(VRAPoint point)
        {
            var l = (int)Math.Round(point.Level);

            // A new slot is opened unless a slot already exists, the previous point was not a
            // no-response, and this point is lower than it. Example: a response at 40 followed by
            // 30 stays in the same slot, while a later 50 opens a new one. The very first point
            // always opens a slot.
            var clearCells =
                !(HasAny &&
                m_lastResult.HasValue &&
                !m_lastResult.Value.Result.IsNoResponse() &&
                point.Level < m_lastResult.Value.Level);

            m_lastResult = (point.Level, point.Result);

            var cell = FindCell(l);

            if (cell == null)
            {
                // The new cell is resized to the current slot count before the loop below. That
                // loop then gives it the new slot as well.
                cell = AddCell(l);
            }

            if (clearCells)
            {
                foreach (var adjCell in Cells)
                {
                    adjCell.AddPoint(null);
                }
            }

            cell.SetPoint(point);

            // This lowers the minimum step by step. UpdateMinResult instead rescans every cell
            // after a replace or delete.
            if (point.Result.IsResponse() && (!MinimumResult.HasValue || MinimumResult > point.Level))
            {
                MinimumResult = point.Level;
            }
        }

        public void UpdateLastPoint(VRAPoint point)
        {
            if (point == null)
            {
                return;
            }

            var cell = FindCell(point.Level);

            cell?.SetPoint(point);
            m_lastResult = (point.Level, point.Result);

            UpdateMinResult();
        }

        /// <summary>
        /// Takes the point in each cell's latest slot only, keeps the scored ones and orders them
        /// newest first. The query is lazy and re-reads the cells each time it is enumerated.
        /// </summary>
        private IEnumerable<VRAPoint> EnumerateLastPoints()
        {
            return Cells
                .Select(c => c.VRAResults.LastOrDefault()?.Point)
                .Where(p => p != null && p.Result.IsScored())
                .OrderByDescending(p => p.CreatedTime);
        }

        /// <summary>Deletes the given point if it is the column's newest scored one; returns it, else null.</summary>
        public VRAPoint DeleteLastPoint(VRAPoint point)
        {
            var lastScoredPoints = EnumerateLastPoints();
            var lastPoint = lastScoredPoints.FirstOrDefault();

            // This compares references, so the caller must pass the same VRAPoint instance.
            if (lastPoint == null || lastPoint != point)
            {
                return null;
            }

            // The cells change only if removing the point from the parent's log data succeeded.
            if (m_loggingVm.GetLogData(this)?.Points?.Remove(lastPoint) == true)
            {
                // Check if we are at the very beginning of the logging (only one point entered, this point will be deleted)
                if (lastScoredPoints.Count() == 1)
                {
                    // Will create a new empty "column"
                    foreach (var cell in Cells)
                    {
                        // A count of one means the point was alone in the latest slot, so that
                        // slot is removed from every cell. This assumes every cell has at least
                        // one slot.
                        cell.VRAResults.RemoveAt(cell.VRAResults.Count - 1);
                    }
                }
                else
                {
                    var cell = FindCell(lastPoint.Level);
                    cell.SetPoint(null);
                }

                // Restore m_lastResult from the remaining points
                var newLastPoint = EnumerateLastPoints().FirstOrDefault();
                if (newLastPoint == null)
                {
                    m_lastResult = null;
                }
                else
                {
                    m_lastResult = (newLastPoint.Level, newLastPoint.Result);
                }
                UpdateMinResult();

                return lastPoint;
            }
            return null;
        }

        /// <summary>
        /// Takes the level of the first cell, in collection order, that holds a response in any
        /// slot.
        /// </summary>
        private void UpdateMinResult()
        {
            foreach (var cell in Cells)
            {
                if (cell.VRAResults.Any(r => r.Result.IsResponse()))
                {
                    MinimumResult = cell.Level;
                    return;
                }
            }

            MinimumResult = null;
        }

        public bool Equals(int frequency, Earside earside, TransducerType transducerType)
        {
            return frequency == Frequency && earside == Earside && transducerType == TransducerType;
        }

        /// <summary>
        /// Short localized names, transducer first, for example "transducer-ear".
        /// </summary>
        public string Label => $"{EnumLocalizationConverter.Convert(TransducerType, "short")}-{EnumLocalizationConverter.Convert(Earside, "short")}";
    }
}
