/*
 * Defines the data shapes for sending SMS invitations about prescriptions and for reading the
 * reply. They are records nested in one container class, with no logic of their own. A request
 * holds a send date and a list of invitation entries. Each entry carries organization, patient,
 * insurance and consent data, plus its own list of prescriptions with doctor, pharmacy and
 * medication. The response carries an overall status and a list of locators, each with its own
 * status and per-prescription receipt statuses.
 */
using System;
using System.Collections.Generic;

namespace Choice.Lib.Models
{
    /// <summary>
    /// The outer class only groups the records, so callers name them through it, for example
    /// DrFirstSendSMSInvitationApi.PrescriptionInfo.
    /// </summary>
    public class DrFirstSendSMSInvitationApi
    {
        #region Send SMS Invitation Request

        public record SendSMSInvitation_Request
        {
            /// <summary>
            /// Constructors here and in most records below create their child objects up front, so
            /// a new request can be filled field by field without null checks. Lists start empty,
            /// so the caller must add entries.
            /// </summary>
            public SendSMSInvitation_Request()
            {
                SendSMSInvitation = new();
            }

            public DateTime SentDate { get; set; }

            public SendSMSInvitation SendSMSInvitation { get; set; }
        }

        public record SendSMSInvitation
        {
            public SendSMSInvitation()
            {
                PrescriptionInfo = new();
            }

            /// <summary>
            /// As records these types compare by value, but List properties compare by reference.
            /// Two separately built requests with identical entries are therefore not equal.
            /// </summary>
            public List<PrescriptionInfo> PrescriptionInfo { get; set; }
        }

        public record PrescriptionInfo
        {
            public PrescriptionInfo()
            {
                Organization = new();
                Patient = new();
                Insurance = new();
                Prescription = new();
            }

            /// <summary>
            /// The response's InvitationLocator also carries a ReferenceId, alongside the receipt
            /// statuses for that entry.
            /// </summary>
            public string ReferenceId { get; set; }
            public string InvitationType { get; set; }

            public Organization Organization { get; set; }
            public Patient Patient { get; set; }
            public Insurance Insurance { get; set; }

            /// <summary>
            /// Defaults to false unless the caller sets it.
            /// </summary>
            public bool PatientConsentObtained { get; set; }

            public List<Prescription> Prescription { get; set; }
        }

        public record Prescription
        {
            public Prescription()
            {
                Doctor = new();
                Pharmacy = new();
                Medication = new();
            }

            /// <summary>
            /// RXReceiptStatus in the response has an ExternalId field of the same name, next to
            /// each receipt status.
            /// </summary>
            public string ExternalId { get; set; }
            public string Status { get; set; }
            /// <summary>
            /// Held as a plain string with no format enforced, unlike SentDate, which is a
            /// DateTime.
            /// </summary>
            public string WrittenDate { get; set; }

            public Doctor Doctor { get; set; }
            public Pharmacy Pharmacy { get; set; }
            public Medication Medication { get; set; }

            /// <summary>
            /// Only Quantity is nullable, so only it can be left unset as null. Refills and
            /// DaysSupply start at 0 and AllowSubstitution at false, so an unset value looks the
            /// same as an explicit zero or false.
            /// </summary>
            public double? Quantity { get; set; }
            public string QuantityUnit { get; set; }
            public int Refills { get; set; }
            public int DaysSupply { get; set; }
            public string Directions { get; set; }
            public string DeliveryType { get; set; }
            public bool AllowSubstitution { get; set; }
        }

        /// <summary>
        /// Has no constructor, so both strings start null. Insurance, Address, Status and
        /// RXReceiptStatus are the same.
        /// </summary>
        public record Medication
        {
            public string DrugDescription { get; set; }
            public string NDC { get; set; }
        }

        public record Pharmacy
        {
            public Pharmacy()
            {
                Address = new();
            }

            public string StoreName { get; set; }
            public string NCPDPID { get; set; }
            public Address Address { get; set; }
            public string Phone { get; set; }
            public string Fax { get; set; }

            public string Flags { get; set; }
        }

        public record Doctor
        {
            public Doctor()
            {
                Address = new();
            }

            public string NPI { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Specialty { get; set; }
            public Address Address { get; set; }
            public string OfficePhone { get; set; }
        }

        public record Insurance
        {
            public string MemberId { get; set; }
            public string Group { get; set; }
            public string RxBin { get; set; }
            public string RxPcn { get; set; }
        }

        public record Patient
        {
            public Patient()
            {
                Address = new();
            }

            public string ExternalId { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string MobilePhone { get; set; }
            public string DateOfBirth { get; set; }
            public string Gender { get; set; }
            public Address Address { get; set; }
        }

        public record Organization
        {
            public Organization()
            {
                Address = new();
            }

            public string OrganizationId { get; set; }
            public string Type { get; set; }
            public string Name { get; set; }
            public string NPI { get; set; }
            public string MainPhone { get; set; }
            public Address Address { get; set; }
        }

        /// <summary>
        /// Pharmacy, Doctor, Patient and Organization each create their own Address in their
        /// constructors, so changing one never changes another.
        /// </summary>
        public record Address
        {
            public string Address1 { get; set; }
            public string Address2 { get; set; }
            public string City { get; set; }
            public string State { get; set; }
            public string ZipCode { get; set; }
        }

        #endregion

        #region Send SMS Invitation Response

        public record SendSMSInvitation_Response
        {
            /// <summary>
            /// Pre-creating Status and the locator wrapper lets callers read Status.Result and walk
            /// InvitationLocator on a fresh response without null checks. Both start with empty
            /// contents.
            /// </summary>
            public SendSMSInvitation_Response()
            {
                Status = new();
                SendSMSInvitationResponse = new();
            }

            public Status Status { get; set; }
            public DateTime SentDate { get; set; }
            public string Server { get; set; }
            public string ResponseId { get; set; }
            public SendSMSInvitationResponse SendSMSInvitationResponse { get; set; }
            public string _xmlns { get; set; }
        }

        public record SendSMSInvitationResponse
        {
            public SendSMSInvitationResponse()
            {
                InvitationLocator = new();
            }

            public List<InvitationLocator> InvitationLocator { get; set; }
        }

        public record InvitationLocator
        {
            public InvitationLocator()
            {
                Status = new();
                PrescriptionReceiptStatus = new();
            }

            public Status Status { get; set; }
            public string ReferenceId { get; set; }
            public List<RXReceiptStatus> PrescriptionReceiptStatus { get; set; }
        }

        public record RXReceiptStatus
        {
            public string ReceiptStatus { get; set; }
            public string ExternalId { get; set; }
        }

        /// <summary>
        /// The same shape serves as the overall result of the response and as the result of each
        /// individual locator.
        /// </summary>
        public record Status
        {
            public string Result { get; set; }
            public string Code { get; set; }
            public string Description { get; set; }
        }

        #endregion
    }
}
