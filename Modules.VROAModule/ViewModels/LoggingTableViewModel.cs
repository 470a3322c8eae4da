/*
 * Builds a grid of logging columns over one shared set of level rows, using the parent's log data,
 * and keeps the rows aligned as points are added, replaced or deleted. BuildTable gathers the
 * levels of all points at the table's frequencies and may add default rows. It then rebuilds each
 * column from the sorted levels and that column's own non-NST points in creation order. Levels
 * mirrors the first column's cells as rounded integers. Each call is sent to the column matching
 * frequency, ear side and transducer.
 */
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Collections.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Modules.VROAModule.ViewModels
{
    public class LoggingTableViewModel : PropertyChangeHelper
    {
        private VRALoggingViewModel m_parent;
        /// <summary>
        /// Holds 0, 10, …, 90.
        /// </summary>
        private List<double> m_defaultLevels = Enumerable.Range(0, 10).Select(x => x * 10d).ToList();

        public LoggingTableViewModel(VRALoggingViewModel parent, IList<LoggingColumnViewModel> columns)
        {
            m_parent = parent;
            Columns = columns;
            Frequencies = columns.Select(c => c.Frequency).Distinct().ToList();
            BuildTable();
        }

        public IList<int> Frequencies { get; }

        public IList<LoggingColumnViewModel> Columns { get; set; }

        public IEnumerable<IGrouping<int, LoggingColumnViewModel>> FrequencyColumns { get; set; }

        public IObservableCollection<int> Levels { get; private set; }

        private VRALogData GetLogData(Common.Interfaces.Enums.Earside e, Common.Interfaces.Enums.TransducerType t)
        {
            return m_parent.GetLogData(e, t);
        }

        private IEnumerable<VRAPoint> GetColumnPoints(int f, Common.Interfaces.Enums.Earside e, Common.Interfaces.Enums.TransducerType t)
        {
            // NST points are left out of the columns. BuildTable does count their levels, so such
            // a level can still add an empty row.
            return GetLogData(e, t)?.Points?.Where(p => p.Frequency == f && !p.IsNst);
        }

        private IEnumerable<VRAPoint> GetColumnPoints(LoggingColumnViewModel c)
        {
            return GetColumnPoints(c.Frequency, c.Earside, c.TransducerType);
        }

        private void BuildTable()
        {
            var allLevels = new List<double>();

            foreach(var c in Columns)
            {
                var points = GetLogData(c.Earside, c.TransducerType)?.
                    Points?.
                    Where(p => Frequencies.Contains(p.Frequency))?.
                    Select(p => p.Level);

                if (points != null)
                {
                    allLevels.AddRange(points);
                }
            }


            // Default rows are added only when the parent does not hide empty cells and Ctrl is
            // not held at build time.
            if (!m_parent.HideEmptyCells && !KeyboardHelper.IsCtrlDown)
            {
                allLevels.AddRange(m_defaultLevels);
            }

            // Example: points at 35 and 40 plus the defaults give 0, 10, 20, 30, 35, 40, 50 … 90.
            allLevels = allLevels.Distinct().OrderBy(l => l).ToList();

            foreach(var c in Columns)
            {
                c.Build(allLevels, GetColumnPoints(c)?.OrderBy(p => p.CreatedTime));
            }

            FrequencyColumns = Columns.GroupBy(c => c.Frequency);
            // At least one column is needed; First throws on an empty list.
            Levels = new ConverterObservableCollection<LoggingCellViewModel, int>(
                Columns.First().Cells,
                c => (int)Math.Round(c.Level),
                false);
        }


        public void AddLogPoint(LoggingPointViewModel point)
        {
            AddLogPoint(point.VRAPoint, point.Earside, point.TransducerType);
        }

        public void AddLogPoint(VRAPoint point, Common.Interfaces.Enums.Earside earside, Common.Interfaces.Enums.TransducerType transducerType)
        {
            // A matching column must exist, since it is used without a null check.
            var column = Columns.FirstOrDefault(c => c.Equals(point.Frequency, earside, transducerType));

            // Check if we have to check for new cells in columns.
            var cellsCount = column.Cells.Count;

            // The cell count before and after tells whether this point created a new level row.
            column.AddLogPoint(point);

            if (cellsCount != column.Cells.Count)
            {
                // New cell appeared, make sure all columns have the same level cells.
                foreach (var c in Columns)
                {
                    // Every column gets the rounded level. EnsureCells skips columns that already
                    // have it, including the one just changed.
                    c.EnsureCells(Math.Round(point.Level));
                }
            }
        }

        public bool DeleteLastLogPoint(LoggingPointViewModel point)
        {
            var column = Columns.FirstOrDefault(c => c.Equals(point.Frequency, point.Earside, point.TransducerType));

            // Deleting is tried only when the point's level has a cell in the matching column.
            if (column?.FindCell(point.Level) != null)
            {
                return column.DeleteLastPoint(point.VRAPoint) != null;
            }
            return false;

        }

        public void ReplaceLastLogPoint(LoggingPointViewModel point)
        {
            var column = Columns.FirstOrDefault(c => c.Equals(point.Frequency, point.Earside, point.TransducerType));

            column.UpdateLastPoint(point.VRAPoint);
        }


        public bool Equals(int frequency, Common.Interfaces.Enums.Earside earside, Common.Interfaces.Enums.TransducerType transducerType)
        {
            return Columns.Any(c => c.Equals(frequency, earside, transducerType));
        }
    }
}
