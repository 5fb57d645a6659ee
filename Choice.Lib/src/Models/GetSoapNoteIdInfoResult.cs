/*
 * Carries the details of a soap note: patient, encounter date, owner, letter, status, completion
 * flag and primary sign-off users.
 */
using System;

using pelviTor.Base;


namespace Choice.Lib.Models {
    public class GetSoapNoteIdInfoResult {
        public Int32 Patient_Id { get; set; }
        /// <summary>
        /// The encounter date is kept as text, not as a DateTime.
        /// </summary>
        public string Encounter_Date { get; set; }
        public Int32 Owner_Id { get; set; }
        public string Completed_Ind { get; set; }
        public Int32 Letter_Id { get; set; }
        public string Status { get; set; }
        public string Primary_Signoff_Users { get; set; }
    }
}
