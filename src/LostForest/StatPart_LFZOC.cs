/*
 * A stat part that leaves every value unchanged and contributes no explanation text.
 */
using RimWorld;
using Verse;

namespace LostForest
{
    public class StatPart_LFZOC : StatPart
    {
        public override void TransformValue(StatRequest req, ref float val)
        {
        }

        public override string ExplanationPart(StatRequest req)
        {
            return null;
        }
    }
}
