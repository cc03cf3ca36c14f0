using BepInEx;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using MyDirtyHoe.ConsoleCommands;
using System.IO;
using UnityEngine;

namespace MyDirtyHoe
{
    /// <summary>
    /// The plug-in that BepInEx loads. Awake binds the settings, loads the asset bundle and the
    /// texts, and hooks the pieces, console commands and Harmony patches into the game.
    /// </summary>
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class MyDirtyHoeMod : BaseUnityPlugin
    {
        public const string PluginGUID = "MyDirtyHoe";
        public const string PluginName = "MyDirtyHoe";
        public const string PluginVersion = "1.0.0";

        public static AssetBundle dirtyhoe;
        public static string TranslationFilePath;

        private void Awake()
        {
            MainConfig.Bind(Config);
            dirtyhoe = AssetUtils.LoadAssetBundleFromResources("dirtyhoe", typeof(MyDirtyHoeMod).Assembly);

            LocalisedText.AddLocalisations();
            TranslationFilePath = Path.Combine(Paths.PluginPath, PluginName, "Translations");
            LoadTranslations();
            FileWatcher.WatchTranslationChanges(TranslationFilePath, LoadTranslations);

            PrefabManager.OnVanillaPrefabsAvailable += AddPrefabs.LoadPrefabs;
            CommandManager.Instance.AddConsoleCommand(new RemoveForestry());
            CommandManager.Instance.AddConsoleCommand(new RemovePieces());
            new Harmony(PluginGUID).PatchAll();
        }

        /// <summary>
        /// Adds every file in the Translations folder; runs at start and again on each change there.
        /// </summary>
        private static void LoadTranslations()
        {
            if (!Directory.Exists(TranslationFilePath)) return;
            try
            {
                foreach (var file in Directory.GetFiles(TranslationFilePath))
                {
                    LocalisedText.Localization.AddFileByPath(file);
                }
            }
            catch (IOException e)
            {
                Jotunn.Logger.LogError("There was an issue loading Translation files! " + e.Message);
            }
        }
    }
}
