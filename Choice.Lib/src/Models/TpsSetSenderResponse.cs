/*
 * Reports whether a sender setting update succeeded and, when it did not, the error message.
 */
namespace Choice.Lib.Models
{
    public class TpsSetSenderResponse
    {
        /// <summary>
        /// Defaults to failure with a null message, so an unfilled response never reads as passed.
        /// </summary>
        public TpsSetSenderResponse()
        {
            this.passed = false;
            this.responseMessage = default;
        }

        public TpsSetSenderResponse(bool passed, string responseMessage)
        {
            this.passed = passed;
            this.responseMessage = responseMessage;
        }

        /// <summary>
        /// Indicates success of an update to the sender setting
        /// </summary>
        public bool passed { get; set; }

        /// <summary>
        /// If the response was not successful then this attribute holds the error message
        /// </summary>
        public string responseMessage { get; set; }
    }
}
