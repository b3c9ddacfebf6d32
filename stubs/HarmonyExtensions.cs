// Adds Harmony.UnpatchSelf(), which the plugin calls and Lib.Harmony 2.4.3 lacks; the rest is the real Harmony.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
