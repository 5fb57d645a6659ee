/*
 * Holds one prescription as a flat record of the issuing organization, patient, insurance,
 * prescriber, pharmacy and drug details. Properties are init-only, so their values are fixed once
 * an initializer or deserializer has built the object. provider_phone alone keeps a public setter
 * and can be filled in later. Dates, phones and identifiers are plain strings with no parsing or
 * format checks.
 */
using System;

namespace Choice.Lib.Models.DrFirstPrescriptionInformation
{
    public class PrescriptionDetails
    {
        /// <summary>
        /// Nullable, so an absent external id stays null instead of becoming an empty Guid.
        /// </summary>
        public Guid? external_id { get; init; }
        public string invitation_type { get; init; }
        public string organization_id { get; init; }
        public string organization_type { get; init; }
        public string organization_name { get; init; }
        public string organization_npi { get; init; }
        public string organization_address1 { get; init; }
        public string organization_address2 { get; init; }
        public string organization_city { get; init; }
        public string organization_state { get; init; }
        public string organization_zip { get; init; }
        public string organization_phone { get; init; }
        public string patient_id { get; init; }
        public string patient_first_name { get; init; }
        public string patient_last_name { get; init; }
        public string patient_mobile_phone { get; init; }
        /// <summary>
        /// Kept as text; nothing here checks or converts the date format.
        /// </summary>
        public string patient_birth_date { get; init; }
        public string patient_gender { get; init; }
        public string patient_address1 { get; init; }
        public string patient_address2 { get; init; }
        public string patient_city { get; init; }
        public string patient_state { get; init; }
        public string patient_zip { get; init; }

        public string insurance_member_id { get; init; }
        public string insurance_group_number { get; init; }
        public string insurance_rx_Bin { get; init; }
        public string insurance_rx_Pcn { get; init; }
        /// <summary>
        /// Defaults to false when not supplied.
        /// </summary>
        public bool patient_consent_obtained { get; init; }
        public string prescription_id { get; init; }
        public string rx_status { get; init; }
        /// <summary>
        /// Text like the birth date, not a parsed date.
        /// </summary>
        public string written_date { get; init; }
        public string provider_NPI { get; init; }
        public string provider_first_name { get; init; }
        public string provider_last_name { get; init; }
        public string provider_address1 { get; init; }
        public string provider_address2 { get; init; }
        public string provider_city { get; init; }
        public string provider_state { get; init; }
        public string provider_zip { get; init; }
        public string provider_specialty { get; init; }

        //This can be nullable provider_phone  
        public string provider_phone { get; set; }
        public string pharmacy_store_Name { get; init; }
        public string pharmacy_NCPDPID { get; init; }
        public string pharmacy_address1 { get; init; }
        public string pharmacy_address2 { get; init; }
        public string pharmacy_city { get; init; }
        public string pharmacy_state { get; init; }
        public string pharmacy_zip { get; init; }
        public string pharmacy_phone { get; init; }
        public string pharmacy_fax { get; init; }
        public string pharmacy_flag { get; init; }
        public string drug_description { get; init; }
        public string NDC { get; init; }
        /// <summary>
        /// Nullable and fractional, so a missing quantity is null while amounts such as 0.5 are
        /// kept.
        /// </summary>
        public double? quantity { get; init; }
        public string quantity_unit { get; init; }
        /// <summary>
        /// refills and days_supply default to 0 when not supplied, which looks the same as an
        /// explicit zero.
        /// </summary>
        public int refills { get; init; }
        public int days_supply { get; init; }
        public string directions { get; init; }
        public string delivery_Type { get; init; }
        /// <summary>
        /// Defaults to false when not supplied, the same as an explicit false.
        /// </summary>
        public bool allow_substitution { get; init; }
    }  
}
