/*
 * Carries a single result as one XML string, which is not parsed here.
 */
using pelviTor.Base;


namespace Choice.Lib.Models {
    public class GetDesktopMessageResult {
        public string ResultXml { get; set; }
    }
}
