/*
 * Def carrying a version string and description text for an update note.
 */
using Verse;

namespace LostForest.Data
{
    public class LFUpdateInfo : Def
    {
        public string MODver;
        public string Desc;
    }
}
