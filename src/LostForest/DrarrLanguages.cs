/*
 * Six-value enum whose zero value, None, is what default(DrarrLanguages) yields.
 */
namespace LostForest
{
    public enum DrarrLanguages
    {
        None,
        ManaOverdrive,
        DrarrWard,
        Cocytus,
        Regeneration,
        DrarrInsight
    }
}
