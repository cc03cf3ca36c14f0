/*
 * Registers English display text for the hoe item, its terrain-shaping pieces and its boost
 * messages through Jotunn's localization manager. The shared Localization object is fetched once,
 * when the class is first used, and AddLocalisations must run to fill it before these tokens can
 * show as text.
 */
using System.Collections.Generic;
using Jotunn.Managers;
using Jotunn.Utils;

namespace MyDirtyHoe
{
    internal class LocalisedText
    {
        /// <summary>
        /// This static initializer needs LocalizationManager.Instance to be available when the
        /// class is first touched.
        /// </summary>
        public static Jotunn.Entities.CustomLocalization Localization = LocalizationManager.Instance.GetLocalization();

        /// <summary>
        /// Each dictionary key is a token and each value is its English text; the terrain commands
        /// share the piece_hoe_ prefix.
        /// </summary>
        public static void AddLocalisations()
        {
            // English LocalisedText
            Localization.AddTranslation("English", new Dictionary<string, string>
            {
                // Hoe
                {"item_dirty_hoe", "Dirty Hoe"},
                {"item_dirty_hoe_desc", "A much better Hoe!"},

                // Hoe Commands
                {"piece_hoe_smooth", "Smooth Terrain"},
                {"piece_hoe_flatten", "Flatten Terrain"},
                {"piece_hoe_lower", "Lower Terrain"},
                {"piece_hoe_raise", "Raise Terrain"},
                {"piece_hoe_cultivate_smooth", "Cultivate Smooth"},
                {"piece_hoe_cultivate_flatten", "Cultivate Flatten"},
                {"piece_hoe_paved_smooth", "Stone Paving Smooth"},
                {"piece_hoe_paved_flatten", "Stone Paving Flatten"},
                {"piece_hoe_path", "Dirt Path"},
                {"piece_hoe_paint_dirt", "Paint Dirt"},
                {"piece_hoe_paint_cultivate", "Paint Cultivate"},
                {"piece_hoe_paint_paved", "Paint Paved"},
                {"piece_hoe_paint_grass", "Paint Grass"},

                {"mm_hoe_boost", "Hoe Boost"},
                {"mm_hoe_boost_started", "Hoe Boost Started!"},
                {"mm_hoe_boost_stopped", "Hoe Boost Stopped!"}
            });
        }
    }

}
