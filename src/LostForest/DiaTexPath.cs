/*
 * Constant texture paths under a dialog folder, two suffixed variants for each of two names, for
 * code that loads resources by path string.
 */
namespace LostForest
{
    //「Assets/Resources/」が起点
    public static class DiaTexPath
    {
        public const string PetiteServantDragon_n = "System/Dialog/PetiteServantDragon_n";
        public const string PetiteServantDragon_s = "System/Dialog/PetiteServantDragon_s";
        public const string Dragonia_n = "System/Dialog/Dragonia_n";
        public const string Dragonia_t = "System/Dialog/Dragonia_t";
    }
}
