/*
 * Carries one mail message row with its subject, body, sender, recipients, priority and
 * attachments, plus task fields for the task flag, the owner and completion. Dates, indicator
 * flags and id lists stay as strings, so callers must parse them.
 */
using System;

using pelviTor.Base;


namespace Choice.Lib.Models {
    public class GetMailMessageResult {
        public string Subject { get; set; }
        public string Message { get; set; }
        public string From_name { get; set; }
        public string Mail_to_text { get; set; }
        public string Post_date { get; set; }
        public Int32 Priority { get; set; }
        public string Attachments { get; set; }
        public string From_id { get; set; }
        public string To_ids { get; set; }
        public string Task_ind { get; set; }
        public Int32 Task_owner_id { get; set; }
        public string Task_owner_name { get; set; }
        public string Task_owner_ind { get; set; }
        public string Task_completed_ind { get; set; }
        public string Task_completed_date { get; set; }
    }
}
