/*
 * Marks a response as either completed normally or ended by an exception.
 */
namespace Choice.Lib.Models {
    public enum ResponseStatus {
        Ok,
        Exception
    }
}
