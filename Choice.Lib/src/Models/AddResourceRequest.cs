/*
 * Carries one location's schedule date, resource IDs, and start and end times for adding those
 * resources.
 */
using System;
using System.Collections.Generic;

namespace Choice.Lib.Models {
    public class AddResourceRequest {
        public int LocationEid { get; set; }
        public DateTime ScheduleDate { get; set; }
        public IEnumerable<int> ResourceList { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
    }
}
