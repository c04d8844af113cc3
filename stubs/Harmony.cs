// Stand-in for HarmonyX's Harmony.PatchAll(Type), which the served Lib.Harmony lacks: it hands on
// to Lib.Harmony's own class processor, which does the patching for real.
using System;

namespace HarmonyLib
{
    public static class HarmonyPatchAllType
    {
        public static void PatchAll(this Harmony harmony, Type type)
        {
            harmony.CreateClassProcessor(type).Patch();
        }
    }
}
