/*
 * Carries the outcome of fetching senders: the passed flag and either the sender list or an error
 * message.
 */
using System.Collections.Generic;

namespace Choice.Lib.Models
{
    /// <summary>
    /// Returns Senderlist and most importantly passed=1
    /// </summary>
    public class TpsGetSenderResponse
    {
        /// <summary>
        /// The default is a failed response with neither a list nor a message.
        /// </summary>
        public TpsGetSenderResponse()
        {
            this.senderList = default;
            this.passed = false;
            this.responseMessage = default;
        }

        /// <summary>
        /// Used for failures; senderList stays null, so callers check passed before enumerating it.
        /// </summary>
        public TpsGetSenderResponse(bool passed, string responseMessage)
        {
            this.senderList = default;
            this.passed = passed;
            this.responseMessage = responseMessage;
        }

        /// <summary>
        /// Used for successes; responseMessage stays null.
        /// </summary>
        public TpsGetSenderResponse(bool passed, IEnumerable<TpsGetSenderItem> senderList)
        {
            this.senderList = senderList;
            this.passed = passed;
            this.responseMessage = default;
        }

        
        /// <summary>
        /// Returns a list of system senders
        /// </summary>
        public IEnumerable<TpsGetSenderItem> senderList { get; set; }

        /// <summary>
        /// Indicates success of data retrieval
        /// </summary>
        public bool passed { get; set; }

        /// <summary>
        /// If the response was not successful then this attribute holds the error message
        /// </summary>
        public string responseMessage { get; set; }
    }
}
