/*
 * Personal and contact fields of a client. ClientId and CreatedDate are the only read-only
 * members, so whatever creates or loads the client must supply them; every other field can be
 * edited through this contract.
 */
using System;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Data
{
    /// <summary>The personal data of a client.</summary>
    public interface IClientData
    {
        int ClientId { get; }

        string FirstName { get; set; }

        string LastName { get; set; }

        string MiddleName { get; set; }

        Gender Gender { get; set; }

        /// <summary>
        /// Nullable, so a client can be kept without a known birth date.
        /// </summary>
        DateTime? DateOfBirth { get; set; }

        string SSN { get; set; }

        string Address1 { get; set; }

        string Address2 { get; set; }

        string ZipCode { get; set; }

        string City { get; set; }

        string State { get; set; }

        string HomePhone { get; set; }

        string MobilePhone { get; set; }

        string Email { get; set; }

        string Number { get; set; }

        string CreatedBy { get; set; }

        DateTime CreatedDate { get; }

        bool IsActive { get; set; }

        string Physician { get; set; }

        string Comment { get; set; }
    }
}
