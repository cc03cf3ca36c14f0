/*
 * Appends a tool's radius change to a terrain op's serialized settings and restores it when the
 * settings are read back. On serialize, a Harmony postfix finds the placed op behind the prefab
 * argument, measures its radius against the registered op of the same prefab name through DeltaOf,
 * and writes the magic and delta after the normal fields. On deserialize, a postfix looks for that
 * tail, consumes it only when the magic matches, and replaces the result with a WithDelta clone.
 * Any exception is caught and logged once, and the settings are left as the game produced them.
 */
using HarmonyLib;
using System.Reflection;
using UnityEngine;

namespace MyDirtyHoe
{
    /// <summary>
    /// Carries a placed terrain op's radius change, relative to its registered prefab, as an optional
    /// tail [int magic][float delta] on the serialized settings, and applies it again on deserialize.
    /// Nothing is appended when the delta is 0.
    /// </summary>
    internal static class RadiusWire
    {
        // "HOED" as ASCII bytes.
        internal const int Magic = 0x484F4544;

        // Log-once throttle so a persistent failure is one line + the vanilla path, never a spam wall.
        private static bool _warned;
        private static void WarnOnce(string what, System.Exception e)
        {
            // One flag serves both patches, so after the first failure of either kind every later
            // failure is silent.
            if (_warned) { return; }
            _warned = true;
            Jotunn.Logger.LogWarning("[Hoedin] radius-over-the-wire " + what + " failed; "
                + "operations continue at default size: " + e);
        }

        // Accept the op itself, its GameObject, or a Component on that object.
        private static TerrainOp AsTerrainOp(UnityEngine.Object o)
        {
            // The checks run in this order, and a Component that is not itself a TerrainOp falls
            // through to GetComponent on its object. Anything else yields null, and DeltaOf then
            // returns 0.
            if (o is TerrainOp direct) { return direct; }
            if (o is GameObject go) { return go.GetComponent<TerrainOp>(); }
            if (o is Component c) { return c.GetComponent<TerrainOp>(); }
            return null;
        }

        /// <summary>
        /// The signed radius delta for an op against its registered original, or 0 when there is nothing
        /// to send.
        /// </summary>
        internal static float DeltaOf(TerrainOp placed)
        {
            if (placed == null || placed.m_settings == null || ObjectDB.instance == null) { return 0f; }
            // The registered original is found by the stable hash of the prefab name derived from
            // the placed object's name. The mod's own ops can be found here once TerrainOpRegistry
            // has added them to ObjectDB.
            var origHash = Utils.GetPrefabName(placed.gameObject.name).GetStableHashCode();
            if (!ObjectDB.instance.TryGetTerrainOp(origHash, out TerrainOp orig)
                || orig == null || orig.m_settings == null)
            {
                return 0f;
            }

            TerrainOp.Settings mine = placed.m_settings, baseS = orig.m_settings;
            // Only the first active variant, checked in the order level, raise, smooth, paint,
            // decides the delta. For example, a placed level radius of 6 against an original of
            // 4.5 gives 1.5, even if raise is also set.
            if (mine.m_level) { return mine.m_levelRadius - baseS.m_levelRadius; }
            if (mine.m_raise) { return mine.m_raiseRadius - baseS.m_raiseRadius; }
            if (mine.m_smooth) { return mine.m_smoothRadius - baseS.m_smoothRadius; }
            if (mine.m_paintCleared) { return mine.m_paintRadius - baseS.m_paintRadius; }
            return 0f;
        }

        /// <summary>
        /// A field-for-field Settings clone (MemberwiseClone) with each active variant's radius grown by
        /// <paramref name="delta"/> and floored at 0.
        /// </summary>
        internal static TerrainOp.Settings WithDelta(TerrainOp.Settings src, float delta)
        {
            // MemberwiseClone makes a shallow field copy, so the incoming settings object is left
            // unchanged and only the returned copy carries the new radii.
            var s = (TerrainOp.Settings)_clone.Invoke(src, null);
            // Unlike DeltaOf, this gives every active variant the same delta. A radius of 2 with a
            // delta of -3 becomes max(-1, 0) = 0.
            if (s.m_level) { s.m_levelRadius = System.Math.Max(s.m_levelRadius + delta, 0f); }
            if (s.m_raise) { s.m_raiseRadius = System.Math.Max(s.m_raiseRadius + delta, 0f); }
            if (s.m_smooth) { s.m_smoothRadius = System.Math.Max(s.m_smoothRadius + delta, 0f); }
            if (s.m_paintCleared) { s.m_paintRadius = System.Math.Max(s.m_paintRadius + delta, 0f); }
            return s;
        }

        private static readonly System.Reflection.MethodInfo _clone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        [HarmonyPatch(typeof(TerrainOp.Settings), nameof(TerrainOp.Settings.Serialize))]
        private static class Serialize_Patch
        {
            private static void Postfix(ZPackage pkg, UnityEngine.Object prefab)
            {
                try
                {
                    // Returning here writes nothing extra, so the package holds only the vanilla
                    // fields while the mod is disabled.
                    if (!MainConfig.modEnabled.Value || pkg == null) { return; }
                    float delta = DeltaOf(AsTerrainOp(prefab));
                    // Nothing to carry when there is no change; never put NaN/Infinity on the wire.
                    if (delta == 0f || float.IsNaN(delta) || float.IsInfinity(delta)) { return; }
                    // The int magic goes first because the reader checks it before it reads the
                    // float.
                    pkg.Write(Magic);
                    pkg.Write(delta);
                }
                catch (System.Exception e) { WarnOnce("serialize", e); }
            }
        }

        [HarmonyPatch(typeof(TerrainOp.Settings), nameof(TerrainOp.Settings.Deserialize))]
        private static class Deserialize_Patch
        {
            private static void Postfix(ZPackage pkg, ref TerrainOp.Settings __result)
            {
                try
                {
                    // This side has no modEnabled check, so a tail is applied whenever one is
                    // present.
                    if (__result == null || pkg == null) { return; }

                    // Our tail is 8 bytes; anything shorter cannot be ours.
                    if (pkg.Size() - pkg.GetPos() < 8) { return; }

                    int entry = pkg.GetPos();
                    // On a mismatch the read position is rewound, so the bytes stay in place for
                    // whatever reads the package next.
                    if (pkg.ReadInt() != Magic) { pkg.SetPos(entry); return; }
                    float delta = pkg.ReadSingle();

                    // A 0/NaN/Infinity delta needs no clone; only a finite non-zero delta is applied.
                    if (delta == 0f || float.IsNaN(delta) || float.IsInfinity(delta)) { return; }

                    // Assigning through the ref parameter hands the caller the adjusted clone
                    // instead of the settings the game produced.
                    __result = WithDelta(__result, delta);
                }
                catch (System.Exception e) { WarnOnce("deserialize", e); }
            }
        }
    }
}
