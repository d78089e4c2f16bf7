// Stand-in for the loader's Harmony fork: PatchAll(Type), which Lib.Harmony lacks, handed on to
// Lib.Harmony's own class processor.
using System;

namespace HarmonyLib
{
    public static class HarmonyPatchAllExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type)
        {
            harmony.CreateClassProcessor(type).Patch();
        }
    }
}
