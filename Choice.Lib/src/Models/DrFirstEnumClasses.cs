/*
 * Nests the enum type DrFirstEnumQueueStatus inside a class; the enum declares no members.
 */
namespace Choice.Lib.Models
{
    public class DrFirstEnumClasses
    {
        public enum DrFirstEnumQueueStatus
        {
        }
    }
}
