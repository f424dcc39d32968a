/*
 * Declares two button priorities; Left is 0, Rigth is 1 by default.
 */
namespace CybeDor.Model.Enums
{
    public enum EnumBtnPriority
    {
        Left,
        Rigth
    }
}
