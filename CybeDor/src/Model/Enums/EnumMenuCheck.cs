/*
 * Declares four check-state values, numbered 0 to 3 by default.
 */
namespace CybeDor.Model.Enums
{
    public enum EnumMenuCheck
    {
        AllIsChecked,

        AllIsNotChecked,

        Recommended,

        UserChoice
    }
}
