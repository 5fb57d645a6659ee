/*
 * A positional record holding the global maintenance indicator as an unparsed string.
 */
using pelviTor.Base;


namespace Choice.Lib.Models {
    public record GetIsSystemGloballyDownForMaintenanceResult(
        string maintenance_ind
    ) { }
}
