/*
 * Carries a sent document as four strings: its type, its encoding, its file extension and the
 * document itself.
 */
using pelviTor.Base;


namespace Choice.Lib.Models {
    public class GetFaxSentDocumentResult {
        public string Document_Type { get; set; }
        public string Document_Encoding { get; set; }
        public string Document_Extension { get; set; }
        public string Document { get; set; }
    }
}
