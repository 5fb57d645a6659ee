/*
 * Holds an optional decode template ID; null is allowed.
 */
namespace Choice.Lib.Models {
    public class SaveDecodeCopy {
        public int? DecodeTemplateId { get; set; }
    }
}
