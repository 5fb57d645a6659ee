/*
 * Carries one row that describes a field: its variable, name, enclosure, type and integer maximum
 * length.
 */
using System;

using pelviTor.Base;


namespace Choice.Lib.Models {
    public class GetCOMProcFieldsResult {
        public string proc_variable { get; set; }
        public string field_name { get; set; }
        public string field_enclosure { get; set; }
        public string field_type { get; set; }
        public Int32 max_length { get; set; }
    }
}
