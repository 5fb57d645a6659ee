/*
 * Holds a nested record that pairs a phone number with its formatted form; both values can be set
 * only during initialization.
 */
using pelviTor.Base;


namespace Choice.Lib.Models {
    public class DrFirstSMSEnabledNumbers {

            public record SMSPhoneNumber {
                public string Phone_number { get; init; }
                public string Phone_number_formatted { get; init; }
            }
    }
}
