/*
 * Picks the server and database used for images: a named image server when one is given, otherwise
 * the server and company database from the request validation.
 */
using pelviTor.Base;

namespace Choice.Lib.Models {
    public class ImageServer {
        public string Server { get; } = string.Empty;
        public string Database { get; } = string.Empty;
        
        public ImageServer(GetImageServerResult imageServerResult, RequestValidationResult validationResult) {
            if(!string.IsNullOrEmpty(imageServerResult.Img_Server_Name)) {
                Server = imageServerResult.Img_Server_Name;
                // For example, company "Acme" with extension "_img" gives database "Acme_img".
                Database = validationResult.Company + imageServerResult.Img_Database_Extension;
                ImageServerUsed = true;
            } else {
                // An empty or null server name falls back here and leaves ImageServerUsed false.
                Server = validationResult.Server;
                Database = validationResult.Company;
            }
        }

        public bool ImageServerUsed { get; set; }
    }
}
