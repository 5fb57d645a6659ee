/*
 * Describes one prescription queue entry: its status plus the database and server names tied to
 * it.
 */
using static Choice.Lib.Models.DrFirstEnumClasses;

namespace Choice.Lib.Models
{
    public class DrFirstPrescriptionQueue
    {
        #region Classes

        public record RxQueue
        {
            /// <summary>
            /// Stays 0 when an initializer does not set it.
            /// </summary>
            public int id { get; init; } = 0;
            public int prescription_id { get; init; }    
            public string database_name { get; init; }
            public DrFirstEnumQueueStatus Status { get; init; }
            public string sql_server_name { get; init; }
        }

        #endregion
    }
}
