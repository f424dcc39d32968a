/*
 * Declares a two-value answer enum: Yes defaults to 0, No to 1.
 */
namespace CybeDor.Model.Enums
{
    public enum EnumAnswerToQuestion
    {
        Yes,
        No
    }
}
