// Stand-in for the one HarmonyX call the plug-in makes; the rest is the served Lib.Harmony.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        // Removes every patch made under this instance's id.
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
