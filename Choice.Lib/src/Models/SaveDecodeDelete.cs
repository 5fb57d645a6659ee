/*
 * Holds an optional decode template ID; null is allowed.
 */
namespace Choice.Lib.Models {
    public class SaveDecodeDelete {
        public int? DecodeTemplateId { get; set; }
    }
}
