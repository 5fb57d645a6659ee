/*
 * Pairs a numeric user id with that user's login credentials.
 */
using Choice.AppCenter;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Choice.AppCenter.Models {
	public record User(
		int Id ,
		UserNameAndPassword UserNameAndPassword );

}
