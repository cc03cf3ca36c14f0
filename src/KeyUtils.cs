/*
 * Gates and reads keyboard input for the add-on. IgnoreKeyPresses returns true in several cases:
 * the world or local player isn't ready, or a map, console, text input, password dialog, focused
 * chat or menu is open. Its extra mode also counts store, inventory and text-viewer windows.
 * CheckKeyDown and CheckKeyHeld pass a lower-cased key name to Unity and turn a rejected name into
 * a fixed answer.
 */
using BepInEx.Configuration;
using System;
using UnityEngine;

namespace MyDirtyHoe
{
    internal class KeyUtils
    {
        public static bool IgnoreKeyPresses(bool extra = false)
        {
            if (!extra)
            {
                if (ZNetScene.instance == null || Player.m_localPlayer == null || Minimap.IsOpen() || Console.IsVisible() || TextInput.IsVisible() || ZNet.instance.InPasswordDialog()) return true;

                Chat chat = Chat.instance;
                if (chat != null && chat.HasFocus()) return true;

                return Menu.IsVisible();
            }
            else
            {
                if (ZNetScene.instance == null || Player.m_localPlayer == null || Minimap.IsOpen() || Console.IsVisible() || TextInput.IsVisible() || ZNet.instance.InPasswordDialog()) return true;

                Chat chat = Chat.instance;
                if (chat != null && chat.HasFocus()) return true;
                // Only the extra mode blocks keys while trading or inventory windows are open.
                if (StoreGui.IsVisible() || InventoryGui.IsVisible() || Menu.IsVisible()) return true;

                var textViewer = TextViewer.instance;
                return textViewer != null && textViewer.IsVisible();
            }
        }

        public static bool CheckKeyDown(string value)
        {
            try
            {
                return Input.GetKeyDown(value.ToLower());
            }
            catch
            {
                return false;
            }
        }

        public static bool CheckKeyHeld(string value, bool req = true)
        {
            try
            {
                return Input.GetKey(value.ToLower());
            }
            catch
            {
                // An unreadable key name gives false by default; passing req as false makes it
                // count as held.
                return !req;
            }
        }
    }
}
