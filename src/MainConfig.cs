/*
 * Holds the mod's settings as static ConfigEntry fields that stay null until Bind fills them from
 * the plug-in's config file, so Bind has to run before anything reads them; the plug-in calls it
 * first in its Awake. Each entry falls back to the default given here when the file has no usable
 * value, and every Bind call also registers the entry to be written back to the file.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace MyDirtyHoe
{
    /// <summary>
    /// The mod's settings, bound to the plug-in's .cfg file when the plug-in wakes.
    /// </summary>
    internal class MainConfig
    {
        public static ConfigEntry<bool> modEnabled;
        public static ConfigEntry<bool> useScrollWheel;
        public static ConfigEntry<KeyCode> scrollModKey;
        public static ConfigEntry<bool> resourceCosts;
        public static ConfigEntry<float> forestRadius;
        public static ConfigEntry<float> pieceRadius;

        public static void Bind(ConfigFile config)
        {
            modEnabled = config.Bind("General", "Enabled", true, "Enable this mod");
            useScrollWheel = config.Bind("Scroll Wheel", "HoldBackScrollWheel", true, "Hold the scroll wheel back from the game while placing a piece");
            scrollModKey = config.Bind("Scroll Wheel", "ScrollModifierKey", KeyCode.None, "Hold the wheel back only while this key is down; None holds it back always");
            resourceCosts = config.Bind("Pieces", "ResourceCosts", true, "Raise, paved and paint paved pieces cost Stone; read when the pieces are added");
            forestRadius = config.Bind("Console Commands", "ForestryRadius", 20f, "Radius in metres that remove_forestry clears around the player");
            pieceRadius = config.Bind("Console Commands", "PieceRadius", 10f, "Radius in metres that remove_pieces clears around the player");
        }
    }
}
