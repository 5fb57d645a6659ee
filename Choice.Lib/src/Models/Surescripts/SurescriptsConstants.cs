/*
 * Holds string response codes and one-letter response flags; the codes keep their leading zeros,
 * so they are compared as text, "010" and not 10.
 */
namespace Choice.Lib.Models.Surescripts
{
    public class SurescriptsConstants
    {
        /// <summary>
        /// No message was returned in callback so it was assumed as successful
        /// </summary>
        public const string SURESCRIPTS_RESPONSE_CODE_SUCCESS = "000";

        /// <summary>
        /// Surescripts validation passed
        /// </summary>
        public const string SURESCRIPTS_RESPONSE_CODE_PASSED = "010";

        public const string RESPONSE_FLAG_ERROR = "E";
        public const string RESPONSE_FLAG_CONTINUE = "R";
    }
}
