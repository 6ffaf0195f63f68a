/*
 * Enum of five dialog modes; Clear is zero, so default(DiaType) is Clear.
 */
namespace LostForest
{
    public enum DiaType
    {
        Clear,
        Right,
        Left,
        Mid,
        Center,
    }
}
