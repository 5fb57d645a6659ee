/*
 * Describes a setup tab; DataPage derives from TabWorkName, so "Rx" gives "fData_Rx".
 */
namespace Choice.Lib.Models
{
    public class UserSetupParameters
    {
        public string TabWorkName { get; set; }
        public string Title { get; set; }
		public string ContainerName { get; set; }
		
		public string DataPage { get { return $"fData_{TabWorkName}";} }
        public bool MultiSelect {get; set;}

    }
}
