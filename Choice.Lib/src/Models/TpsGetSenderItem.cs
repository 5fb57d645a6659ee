/*
 * Declares a model class with no properties.
 */
namespace Choice.Lib.Models
{
    public class TpsGetSenderItem
    {
    }
}
