/*
 * Holds a user name and its password as plain strings.
 */
using Choice.AppCenter;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Choice.AppCenter.Models {
	public record UserNameAndPassword(
		string UserName ,
		string Password );


}
