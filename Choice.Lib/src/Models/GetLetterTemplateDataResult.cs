/*
 * Carries letter template data as a string, together with an integer soap note type id.
 */
using System;

using pelviTor.Base;


namespace Choice.Lib.Models {
    public class GetLetterTemplateDataResult {
        public String Letter_Template_data { get; set; }
        public Int32 Soap_Note_Type_Id { get; set; }
    }
}
