/*
 * Def holding a string-to-string table of portrait data read from XML.
 */
using System.Collections.Generic;
using Verse;

namespace LostForest.Data
{
    public class LFICPDataXmlLoader : Def
    {
        public Dictionary<string, string> ICPortraitData = new Dictionary<string, string>();
    }
}
