using System;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Common
{
    /// <summary>A journal entry: its text as bytes.</summary>
    public abstract class JournalData : PropertyChangeHelper
    {
        protected DateTime m_createDate;
        protected bool m_isReadOnly;

        /// <summary>
        /// Stored as is in the journal row's data column.
        /// </summary>
        public byte[] TextData { get; set; }

        public bool HasNewData { get; set; }

        public bool IsModified { get; set; }
    }
}
