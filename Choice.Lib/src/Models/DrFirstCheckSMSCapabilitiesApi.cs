/*
 * Data shapes for an SMS-capability check: a request carries a send time and a list of phone
 * numbers, and a response pairs a status block with per-number capability entries. The records
 * hold no logic, and nested objects and lists start as empty instances, so callers can fill them
 * without null checks.
 */
using System;
using System.Collections.Generic;
namespace Choice.Lib.Models
{
    public class DrFirstCheckSMSCapabilitiesApi
    {
        public record CheckSMSCapabilities_Request
        {
            public DateTime SentDate { get; set; }
            public CheckSMSCapabilities CheckSMSCapabilities { get; set; } = new CheckSMSCapabilities();
        }

        public record CheckSMSCapabilities
        {
            /// <summary>
            /// Numbers are plain strings, and nothing here checks their format.
            /// </summary>
            public List<string> PhoneNumber { get; set; } = new List<string>();
        }

        public record CheckSMSCapabilities_Response
        {
            public Status Status { get; set; } = new Status();
            public DateTime SentDate { get; set; }
            public string? Server { get; set; }
            public string? ResponseId { get; set; }
            public CheckSMSCapabilitiesResponse CheckSMSCapabilitiesResponse { get; set; } = new CheckSMSCapabilitiesResponse();
        }

        public record CheckSMSCapabilitiesResponse
        {
            public List<SMSCapability> SMSCapabilities { get; set; } = new List<SMSCapability>();
        }

        public record SMSCapability
        {
            public string? PhoneNumber { get; set; }
            public bool SMSCapable { get; set; }
            /// <summary>
            /// Capability and opt-out are separate flags, so an entry can mark a number SMS-capable
            /// yet opted out.
            /// </summary>
            public bool SMSOptedOut { get; set; }
        }

        public record Status
        {
            public string? Result { get; set; }
            public string? Code { get; set; }
            public string? Description { get; set; }
        }
   }
}
