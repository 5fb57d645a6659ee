/*
 * Carries an image server name and a database-name extension; ImageServer appends the extension to
 * the company name.
 */
using pelviTor.Base;


namespace Choice.Lib.Models {
    public class GetImageServerResult {
        public string Img_Server_Name { get; set; }
        public string Img_Database_Extension { get; set; }
    }
}
