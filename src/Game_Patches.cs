/*
 * Two Harmony patches into the game. One makes the mouse scroll wheel read as zero while the local
 * player is placing pieces. The other runs after ZNetScene wakes and routes one potion sound's
 * audio to the ambient mixer.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace MyDirtyHoe
{
    // Fix, try to stop Scroll wheel being used as hotbar select
    internal class Game_Patches
    {
        [HarmonyPatch(typeof(ZInput), nameof(ZInput.GetMouseScrollWheel))]
        public static class ZInput_GetMouseScrollWheel_Patch
        {
            public static bool Prefix(ref float __result)
            {
                // Returning true runs the original method, so the patch steps aside when the mod
                // is off, there is no local player, the player is not in place mode or the piece
                // selection panel is open.
                if (!MainConfig.modEnabled.Value || !Player.m_localPlayer || !Player.m_localPlayer.InPlaceMode() || Hud.IsPieceSelectionVisible())
                    return true;

                // With no modifier key set (KeyCode.None), scrolling is always swallowed;
                // otherwise only while that key is held. Returning false skips the original, so
                // callers get the 0.
                if (MainConfig.useScrollWheel.Value && (MainConfig.scrollModKey.Value == KeyCode.None || Input.GetKey(MainConfig.scrollModKey.Value)))
                {
                    __result = 0;
                    return false;
                }

                return true;
            }
        }

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        private static class SFXFix
        {
            private static void Postfix()
            {
                GameObject prefab = ZNetScene.instance.GetPrefab("sfx_Potion_stamina_Start");  // fix to potion sfx_Potion_stamina_Start
                try
                {
                    // Any failure here, such as a missing prefab, no AudioSource in its children
                    // or no AudioMan instance, is caught and logged rather than breaking scene
                    // start.
                    prefab.GetComponentInChildren<AudioSource>().outputAudioMixerGroup = AudioMan.instance.m_ambientMixer;
                }
                catch
                {
                    Jotunn.Logger.LogError("AudioMan.instance.m_ambientMixer could not be assigned on outputAudioMixerGroup");
                }
            }
        }
    }
}
