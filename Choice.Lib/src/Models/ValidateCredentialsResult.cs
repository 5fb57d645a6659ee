/*
 * Wraps the single integer return_value of a credentials check.
 */
namespace Choice.Lib.Models
{
    public class ValidateCredentialsResult
    {
        public int return_value { get; set; }
    }
}
