using System;
using System.Linq;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule.ViewModels
{
    /// <summary>
    /// Cell inside a logging grid
    /// </summary>
    public class LoggingCellViewModel : PropertyChangeHelper, IComparable<LoggingCellViewModel>
    {
        private readonly LoggingColumnViewModel m_column;
        private readonly ObservableCollection<ResultPoint> m_vraResults =
            new ObservableCollection<ResultPoint>();

        public LoggingCellViewModel(LoggingColumnViewModel column, double level)
        {
            // Ear side, frequency and transducer type are always read through this column, so a
            // cell never holds its own copy of them.
            m_column = column;
            Level = level;
        }

        /// <summary>
        /// Level of this cell
        /// </summary>
        public double Level { get; }

        /// <summary>
        /// Ear side of result in this cell
        /// </summary>
        public Earside Earside => m_column.Earside;

        /// <summary>
        /// Frequency of result in this cell
        /// </summary>
        public int Frequency => m_column.Frequency;

        /// <summary>
        /// Transducer type value of result in this cell
        /// </summary>
        public TransducerType TransducerType => m_column.TransducerType;

        public class ResultPoint : PropertyChangeHelper
        {
            private VRAPoint m_point;

            public ResultPoint(VRAPoint point)
            {
                Point = point;
            }

            /// <summary>
            /// VRA Point value attach to this cell
            /// </summary>
            public VRAPoint Point
            {
                get { return m_point; }
                // Result is derived from Point, so a change of point also raises a change
                // notification for Result to refresh bindings on it.
                set { SetProperty(value, ref m_point, () => OnPropertyChanged("Result"), "Point"); }
            }

            /// <summary>
            /// Result in this cell
            /// </summary>
            public VRAResult Result => Point?.Result ?? VRAResult.NoResponse;
        }

        /// <summary>
        /// List of VRA point results attach to this cell
        /// </summary>
        public ObservableCollection<ResultPoint> VRAResults => m_vraResults;

        /// <summary>
        /// Check whether this cell has any VRA Results
        /// </summary>
        public bool HasResults => m_vraResults.Any(p => p.Result.IsScored());

        /// <summary>
        /// Add VRA Point value in this cell
        /// </summary>
        /// <param name="point">VRA Point value</param>
        public void AddPoint(VRAPoint point)
        {
            m_vraResults.Add(new ResultPoint(point));
        }

        /// <summary>
        /// Add logging point view model value in this cell
        /// </summary>
        /// <param name="point">Logging point view model value</param>
        public void AddPoint(LoggingPointViewModel point)
        {
            AddPoint(point.VRAPoint);
        }

        /// <summary>
        /// Set <see cref="VRAPoint"/> value to the last item of <see cref="VRAResults"/>
        /// </summary>
        /// <param name="point">VRA Point value</param>
        public void SetPoint(VRAPoint point)
        {
            // Assumes at least one result exists; on an empty collection the index is -1 and the
            // indexer throws. The new point replaces the one held by the last entry rather than
            // adding a row, so the row count stays the same.
            m_vraResults[m_vraResults.Count - 1].Point = point;
        }

        /// <summary>
        /// Clear VRA Point collection of this cell
        /// </summary>
        public void Clear()
        {
            m_vraResults.Clear();
        }

        /// <summary>
        /// Resize VRA Point collection of this cell
        /// </summary>
        /// <param name="count">Count value to add</param>
        public void Resize(int count)
        {
            // Only grows the collection, never shrinks it. When count is at or below the current
            // size, the loop runs zero times. For example, with 2 existing results and count 5,
            // three placeholder entries are appended.
            for (var i = count - m_vraResults.Count; i > 0; i--)
            {
                // Placeholder entries hold no point, so their Result reads as NoResponse.
                m_vraResults.Add(new ResultPoint(null));
            }
        }

        /// <summary>
        /// Compare <paramref name="cell"/> with current cell based on its <see cref="Level"/>
        /// </summary>
        /// <param name="cell">The object to compare with the current cell instance.</param>
        /// <returns>An integer that indicates whether the current cell's level precedes, follows, or occurs
        /// in the same position in the sort order as the other <paramref name="cell"/>.</returns>
        /// <remarks>Compareson will be done on <see cref="Level"/> property</remarks>
        public int CompareTo(LoggingCellViewModel cell)
        {
            // Orders cells by level ascending. Double.CompareTo places NaN before every other
            // value, and a null cell throws.
            return Level.CompareTo(cell.Level);
        }

        /// <summary>
        /// Whether input values has same value as <see cref="Frequency"/>, <see cref="Earside"/>, 
        /// and <see cref="TransducerType"/> value of this cell or not
        /// </summary>
        /// <param name="frequency">Frequency value to compare</param>
        /// <param name="earside">Earside to compare</param>
        /// <param name="transducerType">Transducer type to compare</param>
        /// <returns>True if all input match with <see cref="Frequency"/>, <see cref="Earside"/>, 
        /// and <see cref="TransducerType"/> value of this cell. Otherwise, false</returns>
        public bool Equals(int frequency, Earside earside, TransducerType transducerType)
        {
            // Matches on the column's frequency, ear and transducer only; level is not part of the
            // match.
            return frequency == Frequency && earside == Earside && transducerType == TransducerType;
        }
    }
}
