/*
 * A positional record wrapping one environment id, which gives it value-based equality.
 */
using pelviTor.Base;


namespace Choice.Lib.Models {
    public record GetDatabaseEnvironmentResult(string environment_id) { }
}
