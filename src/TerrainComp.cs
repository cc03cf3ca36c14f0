/*
 * Gives direct access to private TerrainComp state and makes the mod's bundled terrain ops known
 * to ObjectDB. TC exposes field-reference accessors and a reflective Save call, all resolved once
 * when the class is first used. TerrainOpRegistry runs before each ObjectDB.UpdateRegisters call.
 * It loads the TerrainOp components from the bundle a single time and adds any that are not
 * already listed, so hash lookups such as RadiusWire.DeltaOf can find the mod's prefabs.
 */
using HarmonyLib;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MyDirtyHoe
{
    /// <summary>
    /// Reflective access to TerrainComp's private fields and its Save method.
    /// </summary>
    internal static class TC
    {
        internal static void Save(TerrainComp comp, bool paintOnly = false)
        {
            // The bool is boxed into a one-element argument array to match the resolved Save(bool)
            // overload.
            _save.Invoke(comp, new object[] { paintOnly });
        }

        /// <summary>
        /// FieldRef delegates return the field by reference, so callers can read and assign the
        /// private fields of a given TerrainComp without further reflection.
        /// </summary>
        internal static readonly AccessTools.FieldRef<TerrainComp, bool> Initialized =
            AccessTools.FieldRefAccess<TerrainComp, bool>("m_initialized");
        internal static readonly AccessTools.FieldRef<TerrainComp, int> Width =
            AccessTools.FieldRefAccess<TerrainComp, int>("m_width");
        internal static readonly AccessTools.FieldRef<TerrainComp, bool[]> ModifiedHeight =
            AccessTools.FieldRefAccess<TerrainComp, bool[]>("m_modifiedHeight");
        internal static readonly AccessTools.FieldRef<TerrainComp, float[]> LevelDelta =
            AccessTools.FieldRefAccess<TerrainComp, float[]>("m_levelDelta");
        internal static readonly AccessTools.FieldRef<TerrainComp, float[]> SmoothDelta =
            AccessTools.FieldRefAccess<TerrainComp, float[]>("m_smoothDelta");
        internal static readonly AccessTools.FieldRef<TerrainComp, bool[]> ModifiedPaint =
            AccessTools.FieldRefAccess<TerrainComp, bool[]>("m_modifiedPaint");
        internal static readonly AccessTools.FieldRef<TerrainComp, Color[]> PaintMask =
            AccessTools.FieldRefAccess<TerrainComp, Color[]>("m_paintMask");
        internal static readonly AccessTools.FieldRef<TerrainComp, ZNetView> NView =
            AccessTools.FieldRefAccess<TerrainComp, ZNetView>("m_nview");

        private static readonly MethodInfo _save =
            AccessTools.Method(typeof(TerrainComp), "Save", new[] { typeof(bool) });
    }

    /// <summary>
    /// Adds the mod bundle's terrain op prefabs to ObjectDB.m_terrainOps before the registers are rebuilt,
    /// so lookups by prefab hash can find them.
    /// </summary>
    [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.UpdateRegisters))]
    internal static class TerrainOpRegistry
    {
        private static System.Collections.Generic.List<TerrainOp> _ours;

        private static System.Collections.Generic.List<TerrainOp> Ours()
        {
            // The list is cached once the bundle has been scanned, so the bundle is scanned at most
            // once; before the bundle is loaded nothing is cached and a later call scans it.
            if (_ours != null) { return _ours; }
            var b = MyDirtyHoeMod.dirtyhoe;
            if (b == null) { return new System.Collections.Generic.List<TerrainOp>(); }
            _ours = new System.Collections.Generic.List<TerrainOp>();
            foreach (var go in b.LoadAllAssets<GameObject>())
            {
                if (go == null) { continue; }
                // Only assets whose root object carries a TerrainOp are kept; all other assets are
                // skipped.
                var t = go.GetComponent<TerrainOp>();
                if (t != null) { _ours.Add(t); }
            }
            Jotunn.Logger.LogInfo("[Hoedin] " + _ours.Count + " terrain op prefab(s) to register with ObjectDB");
            return _ours;
        }

        private static void Prefix(ObjectDB __instance)
        {
            if (__instance == null || __instance.m_terrainOps == null) { return; }
            int added = 0;
            foreach (var op in Ours())
            {
                // Contains stops repeated UpdateRegisters calls from adding duplicates. For
                // example, with three bundled ops of which one is already listed, two are added.
                if (op != null && !__instance.m_terrainOps.Contains(op))
                {
                    __instance.m_terrainOps.Add(op);
                    added++;
                }
            }
            // Logging only when something was added keeps later rebuilds quiet.
            if (added > 0)
            {
                Jotunn.Logger.LogInfo("[Hoedin] registered " + added + " terrain op(s) with ObjectDB "
                    + "(total " + __instance.m_terrainOps.Count + ")");
            }
        }
    }
}
