/*
 * Carries a file's name and MIME type, which default to empty, plus its raw bytes, which default
 * to null.
 */
namespace Choice.Lib.Models {
    public class GetFileDataResult {
        public string File_Name { get; set; } = string.Empty;
        public string Mime_Type { get; set; } = string.Empty;
        public byte[] Data { get; set; }
    }
}
