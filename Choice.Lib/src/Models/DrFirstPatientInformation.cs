/*
 * Nested records hold patient phone entries, encode/decode item pairs, and a list of SMS phone
 * numbers with one selected number; the outer class only groups them.
 */
using System.Collections.Generic;

namespace Choice.Lib.Models
{
    public class DrFirstPatientInformation
    {
        #region Classes

        public record PhoneNumbers
        {
            public string phone_number_formatted { get; init; }
            public string phone_number { get; init; }
            public int phone_type_id { get; init; }
            /// <summary>
            /// Unlike the other properties of this record, this one has a setter, so it can be
            /// changed after the record is built.
            /// </summary>
            public int? sms_capable { get; set; }
            public int? last_used_for_rx { get; init; }
        }

        public record Item
        {
            public string encode { get; init; }
            public string decode { get; init; }
        }

        public record PhoneInformation
        {
            public IList<DrFirstSMSEnabledNumbers.SMSPhoneNumber> smsPhoneNumbers { get; set; }
            public string selectedPhoneNumber { get; set; }
        }

        #endregion
    }
}
