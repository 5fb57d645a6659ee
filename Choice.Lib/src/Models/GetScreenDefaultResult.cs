/*
 * Carries a default-check value and a window function name as two plain strings.
 */
using pelviTor.Base;


namespace Choice.Lib.Models {
    public class GetScreenDefaultResult {
        public string Default_Check { get; set; }
        public string Win_Function { get; set; }
    }
}
