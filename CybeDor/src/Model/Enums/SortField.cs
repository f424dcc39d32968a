/*
 * Declares three sort fields; default(SortField) is Name, the value 0.
 */
namespace CybeDor.Model.Enums
{
    public enum SortField
    {
        Name,
        TotalSize,
        Date
    }
}
