/*
 * Declares two sort directions; default(SortOrder) is Ascending, the value 0.
 */
namespace CybeDor.Model.Enums
{
    public enum SortOrder
    {
        Ascending,
        Descending
    }
}
