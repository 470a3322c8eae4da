using System;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Data.Common
{
    /// <summary>The personal data of a client.</summary>
    public abstract class ClientData : PropertyChangeHelper, IClientData
    {
        protected Guid m_guid;

        public int ClientId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string MiddleName { get; set; }

        public Gender Gender { get; set; }

        /// <summary>
        /// Nullable, unlike CreatedDate, so a client can exist without a date of birth.
        /// </summary>
        public DateTime? DateOfBirth { get; set; }

        public string SSN { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string ZipCode { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string HomePhone { get; set; }

        public string MobilePhone { get; set; }

        public string Email { get; set; }

        public string Number { get; set; }

        public string CreatedBy { get; set; }

        public DateTime CreatedDate { get; set; }

        public bool IsActive { get; set; }

        public string Physician { get; set; }

        public string Comment { get; set; }
    }
}
