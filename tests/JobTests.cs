/*
 * Tests start the plug-in once in a temporary BepInEx root, then check its config file, its piece
 * table, its translations, its two console commands, its scroll-wheel and potion-sound patches,
 * its terrain op registration and the radius it adds to serialized terrain settings. Host's static
 * constructor builds the folders, files and game singletons. JobTests' static constructor triggers
 * it through Host.Start before reading the player id. All tests share that one process-wide state,
 * so tests that change a config value, prefab list or input flag put it back in a finally block.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;
using MyDirtyHoe;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

// Harmony patches are process-wide, so the tests share one started plug-in and run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MyDirtyHoe.Tests
{
    /// <summary>Starts the plug-in once, as BepInEx and the game would.</summary>
    internal static class Host
    {
        /// <summary>
        /// Root is a new temporary folder for each test run. Translations is the
        /// plugins/MyDirtyHoe/Translations folder under it.
        /// </summary>
        internal static readonly string Root = Directory.CreateTempSubdirectory("dirtyhoe").FullName;
        internal static readonly string Translations = Path.Combine(Root, "plugins", "MyDirtyHoe", "Translations");

        /// <summary>
        /// The cfg and start.csv are written before the plug-in component is added. The start tests
        /// expect PieceRadius 12 from this cfg and the German text from start.csv.
        /// </summary>
        static Host()
        {
            Paths.BepInExRootPath = Root;
            Directory.CreateDirectory(Paths.ConfigPath);
            File.WriteAllText(Path.Combine(Paths.ConfigPath, "MyDirtyHoe.cfg"), "[Console Commands]\nPieceRadius = 12\n");
            Directory.CreateDirectory(Translations);
            File.WriteAllText(Path.Combine(Translations, "start.csv"), "language,German\npiece_hoe_raise,Gelände anheben\n");
            new GameObject("BepInEx_Manager").AddComponent<MyDirtyHoeMod>();
            new GameObject("_AudioMan").AddComponent<AudioMan>();
            new GameObject("_Game").AddComponent<Game>();
            new GameObject("_ZNetScene").AddComponent<ZNetScene>();
            new GameObject("_ObjectDB").AddComponent<ObjectDB>();
            // The scroll-wheel tests toggle placeMode on this player. A new GameObject sits at the
            // origin, so spawned x and z values are distances from it.
            Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        }

        /// <summary>
        /// The body is empty on purpose. Calling it makes the runtime run the static constructor
        /// first, so set-up happens once however many classes call it.
        /// </summary>
        internal static void Start() { }
    }

    public class JobTests
    {
        /// <summary>
        /// The order matches the piece table order that
        /// Pieces_InCallOrderWithCategorySoundAndStoneCost expects. The terrain op tests look up
        /// each name.
        /// </summary>
        private static readonly string[] Names = { "mm_smooth", "mm_flatten", "mm_lower", "mm_raise", "mm_cultivate_smooth",
            "mm_cultivate_flatten", "mm_paved_smooth", "mm_paved_flatten", "mm_dirt_path", "mm_paint_dirt",
            "mm_paint_cultivate", "mm_paint_paved", "mm_paint_grass" };
        /// <summary>
        /// Me is read from the game's profile after Host has started. Other is the creator id used
        /// for pieces the tests treat as another player's.
        /// </summary>
        private static readonly long Me;
        private const long Other = -7;

        static JobTests()
        {
            // Host creates the Game component, so it must run before Game.instance is read.
            Host.Start();
            Me = Game.instance.GetPlayerProfile().GetPlayerID();
        }

        private static T Spawn<T>(float x, float z) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.transform.position = new Vector3(x, 0, z);
            // The ZNetView is what InWorld searches for, so every spawned object can be checked
            // for removal.
            go.AddComponent<ZNetView>();
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Pieces are placed on the x axis, so x is the distance from the player. For example,
        /// Build(4, …) is 4 m away, inside the 12 m piece radius.
        /// </summary>
        private static Piece Build(float x, Piece.PieceCategory category, long creator)
        {
            var piece = Spawn<Piece>(x, 0);
            piece.m_category = category;
            piece.m_creator = creator;
            return piece;
        }

        /// <summary>
        /// A component counts as present while any live ZNetView shares its game object.
        /// </summary>
        private static bool InWorld(Component c) => UnityEngine.Object.FindObjectsOfType<ZNetView>().Any(v => v.gameObject == c.gameObject);

        private static string Run(string command)
        {
            // Single throws if no command, or more than one, has this name. The returned Help text
            // is checked for the radius.
            var cmd = CommandManager.Instance.CustomCommands.Single(c => c.Name == command);
            cmd.Run(new string[0]);
            return cmd.Help;
        }

        private static string Logged(Action action)
        {
            var was = System.Console.Out;
            var log = new StringWriter();
            System.Console.SetOut(log);
            // Console.Out is put back even if the action throws, and only the captured text is
            // returned.
            try { action(); } finally { System.Console.SetOut(was); }
            return log.ToString();
        }

        private static TerrainOp Registered(string name)
        {
            // Looks up the op by the name's stable hash. A missing op fails the calling test here.
            Assert.True(ObjectDB.instance.TryGetTerrainOp(name.GetStableHashCode(), out var op));
            return op;
        }

        // The game sends the registered mm_flatten settings with the placed op as prefab.
        private static ZPackage SendFlatten(float placedRadius)
        {
            // The clone's level radius is the value to send. It is serialized with the registered
            // settings and then destroyed. SetPos(0) rewinds the package so Deserialize reads from
            // the start.
            var placed = new GameObject("mm_flatten(Clone)").AddComponent<TerrainOp>();
            placed.m_settings = new TerrainOp.Settings { m_level = true, m_levelRadius = placedRadius };
            var wire = new ZPackage();
            Registered("mm_flatten").m_settings.Serialize(wire, placed);
            UnityEngine.Object.Destroy(placed.gameObject);
            wire.SetPos(0);
            return wire;
        }

        private static ZPackage FlattenWithTail(int magic, float delta)
        {
            var wire = new ZPackage();
            // No placed op is passed, and an int plus a float is appended. That makes 8 bytes more
            // than the plain settings, which RadiusWire_TailRules subtracts.
            Registered("mm_flatten").m_settings.Serialize(wire, null);
            wire.Write(magic);
            wire.Write(delta);
            wire.SetPos(0);
            return wire;
        }

        [Fact]
        public void Start_ReadsTheCfgAndWritesItsSixSettings()
        {
            // 12 comes from the pre-written cfg. The loop then requires all six keys, with
            // defaults such as ForestryRadius = 20 written alongside.
            Assert.Equal(12f, MainConfig.pieceRadius.Value);
            var cfg = File.ReadAllText(Path.Combine(Paths.ConfigPath, "MyDirtyHoe.cfg"));
            foreach (var key in new[] { "Enabled", "HoldBackScrollWheel", "ScrollModifierKey = None", "ResourceCosts", "ForestryRadius = 20", "PieceRadius = 12" })
            {
                Assert.Contains(key, cfg);
            }
        }

        [Fact]
        public void Pieces_InCallOrderWithCategorySoundAndStoneCost()
        {
            var table = PieceManager.Instance.GetPieceTable("_DirtyHoePieceTable").m_pieces;
            var pieces = table.Select(p => p.GetComponent<Piece>()).ToList();
            // Expected results: nine Misc pieces then four Paint pieces, one place sound each, and
            // Stone costs of 2 for mm_raise and 1 each for mm_paved_smooth, mm_paved_flatten and
            // mm_paint_paved.
            Assert.Equal(Names, table.Select(p => p.name));
            Assert.Equal(Enumerable.Repeat("Misc", 9).Concat(Enumerable.Repeat("Paint", 4)),
                pieces.Select(p => PieceManager.Instance.GetCategoryName(p.m_category)));
            Assert.Equal(new[] { "hoe", "hoe", "hammer_stone", "hoe", "cultivator", "cultivator", "hoe", "hoe", "hoe",
                "cultivator", "cultivator", "cultivator", "cultivator" }.Select(s => "sfx_build_" + s),
                pieces.Select(p => p.m_placeEffect.m_effectPrefabs[0].m_prefab.name));
            Assert.Equal(new[] { 0, 0, 0, 2, 0, 0, 1, 1, 0, 0, 0, 1, 0 },
                pieces.Select(p => p.m_resources.Where(r => r.m_resItem == "Stone").Sum(r => r.m_amount)));
        }

        [Fact]
        public void Pieces_WithResourceCostsOff_CostNothing()
        {
            try
            {
                MainConfig.resourceCosts.Value = false;
                AddPrefabs.LoadPrefabs();
                Assert.All(PieceManager.Instance.GetPieceTable("_DirtyHoePieceTable").m_pieces,
                    p => Assert.Empty(p.GetComponent<Piece>().m_resources));
            }
            finally
            {
                // Restoring costs and reloading keeps the stone costs for tests that run later.
                MainConfig.resourceCosts.Value = true;
                AddPrefabs.LoadPrefabs();
            }
        }

        [Fact]
        public void Texts_EnglishAndTranslationFilesAtStartAndOnChange()
        {
            var localization = LocalizationManager.Instance.GetLocalization();
            // English comes from the plug-in itself and German from start.csv at start-up.
            Assert.Equal("Smooth Terrain", localization.GetTranslations("English")["piece_hoe_smooth"]);
            Assert.Equal("Gelände anheben", localization.GetTranslations("German")["piece_hoe_raise"]);

            // A full collection runs first, so the check below passes only if whatever picks up
            // file changes is still reachable after it.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            File.WriteAllText(Path.Combine(Host.Translations, "change.csv"), "language,German\npiece_hoe_lower,Gelände absenken\n");
            // Polls at most 100 times 50 ms, about 5 s, and stops as soon as the new key appears.
            for (int i = 0; i < 100 && !localization.GetTranslations("German").ContainsKey("piece_hoe_lower"); i++) { Thread.Sleep(50); }
            Assert.Equal("Gelände absenken", localization.GetTranslations("German")["piece_hoe_lower"]);
        }

        [Fact]
        public void Translations_MissingFolder_IsNotWatchedAndNothingThrows()
        {
            var missing = Path.Combine(Host.Root, "missing");
            var was = MyDirtyHoeMod.TranslationFilePath;
            // The path is put back in finally. The assertion requires that watching a folder that
            // does not exist writes nothing to the console.
            MyDirtyHoeMod.TranslationFilePath = missing;
            try
            {
                Assert.Empty(Logged(() => FileWatcher.WatchTranslationChanges(missing, () => { })));
            }
            finally { MyDirtyHoeMod.TranslationFilePath = was; }
        }

        [Fact]
        public void RemoveForestry_ClearsTreesRocksAndBushesNearby()
        {
            // Distances are 5, 6 and about 2.83 m, all under the 20 m radius. The Tree-type
            // destructible at 3 m goes too, while the tree at 40 m stays.
            var near = new Component[] { Spawn<TreeBase>(5, 0), Spawn<Destructible>(0, 6), Spawn<Pickable>(2, 2) };
            var stump = Spawn<Destructible>(-3, 0);
            stump.m_destructibleType = DestructibleType.Tree;
            var far = Spawn<TreeBase>(40, 0);

            Assert.Contains("20m", Run("remove_forestry"));
            Assert.All(near.Append(stump), c => Assert.False(InWorld(c)));
            Assert.True(InWorld(far));
        }

        [Fact]
        public void RemoveForestry_KeepsWhatIsAtTheRadiusAndOtherDestructibleTypes()
        {
            // A tree at exactly 20 m stays, so only objects strictly inside the radius go. A
            // Character-type destructible stays even at 2 m.
            var atRadius = Spawn<TreeBase>(20, 0);
            var spawner = Spawn<Destructible>(2, 0);
            spawner.m_destructibleType = DestructibleType.Character;

            Run("remove_forestry");
            Assert.True(InWorld(atRadius));
            Assert.True(InWorld(spawner));
        }

        [Fact]
        public void RemovePieces_ClearsOwnPiecesNearby()
        {
            // The player's own Misc piece at 4 m is inside 12 m and goes. The Building at 30 m
            // stays.
            var near = Build(4, Piece.PieceCategory.Misc, Me);
            var far = Build(30, Piece.PieceCategory.Building, Me);

            Assert.Contains("12m", Run("remove_pieces"));
            Assert.False(InWorld(near));
            Assert.True(InWorld(far));
        }

        [Fact]
        public void RemovePieces_TakesOtherPlayersPiecesNearbyUnlessMisc()
        {
            // Another player's Misc piece at 3 m stays, their Crafting piece at 5 m goes, and
            // their Building at 15 m is beyond 12 m and stays.
            var theirMisc = Build(3, Piece.PieceCategory.Misc, Other);
            var theirBench = Build(5, Piece.PieceCategory.Crafting, Other);
            var theirFarWall = Build(15, Piece.PieceCategory.Building, Other);

            Run("remove_pieces");
            Assert.True(InWorld(theirMisc));
            Assert.False(InWorld(theirBench));
            Assert.True(InWorld(theirFarWall));
        }

        [Fact]
        public void ScrollWheel_IsHeldBackWhilePlacing()
        {
            ZInput.mouseScrollWheel = 1;
            Player.m_localPlayer.placeMode = true;
            // With the wheel at 1 while placing, the patched read returns 0.
            try { Assert.Equal(0f, ZInput.GetMouseScrollWheel()); }
            finally { Player.m_localPlayer.placeMode = false; }
        }

        [Fact]
        public void ScrollWheel_PassesThroughUnlessTheModHoldsItBack()
        {
            // Each step leaves one condition unmet: not placing, mod disabled, wheel option off,
            // piece selection open, or modifier key set but not held. Only with LeftAlt held and
            // every other condition met does the read drop to 0.
            ZInput.mouseScrollWheel = 1;
            try
            {
                Assert.Equal(1f, ZInput.GetMouseScrollWheel());
                Player.m_localPlayer.placeMode = true;
                MainConfig.modEnabled.Value = false;
                Assert.Equal(1f, ZInput.GetMouseScrollWheel());
                MainConfig.modEnabled.Value = true;
                MainConfig.useScrollWheel.Value = false;
                Assert.Equal(1f, ZInput.GetMouseScrollWheel());
                MainConfig.useScrollWheel.Value = true;
                Hud.pieceSelectionVisible = true;
                Assert.Equal(1f, ZInput.GetMouseScrollWheel());
                Hud.pieceSelectionVisible = false;
                MainConfig.scrollModKey.Value = KeyCode.LeftAlt;
                Assert.Equal(1f, ZInput.GetMouseScrollWheel());
                Input.heldKeys.Add(KeyCode.LeftAlt);
                Assert.Equal(0f, ZInput.GetMouseScrollWheel());
            }
            finally
            {
                // Resets every flag and key this test touched, because the other tests rely on the
                // defaults.
                Player.m_localPlayer.placeMode = Hud.pieceSelectionVisible = false;
                MainConfig.modEnabled.Value = MainConfig.useScrollWheel.Value = true;
                MainConfig.scrollModKey.Value = KeyCode.None;
                Input.heldKeys.Clear();
            }
        }

        [Fact]
        public void StaminaPotionSound_GoesToTheAmbientMixer()
        {
            var source = ZNetScene.instance.GetPrefab("sfx_Potion_stamina_Start").GetComponentInChildren<AudioSource>();
            // The prefab's child AudioSource must output to the ambient mixer group.
            Assert.Same(AudioMan.instance.m_ambientMixer, source.outputAudioMixerGroup);
        }

        [Fact]
        public void SfxFix_MissingPrefab_IsLoggedAndNothingThrows()
        {
            var potion = ZNetScene.instance.GetPrefab("sfx_Potion_stamina_Start");
            // The prefab is removed so the potion-sound postfix, called by reflection, cannot find
            // it. The postfix must log "could not be assigned", and the prefab is re-added in
            // finally.
            ZNetScene.instance.m_prefabs.Remove(potion);
            try
            {
                var postfix = AccessTools.Method(typeof(MyDirtyHoeMod).Assembly.GetType("MyDirtyHoe.Game_Patches+SFXFix"), "Postfix");
                Assert.Contains("could not be assigned", Logged(() => postfix.Invoke(null, null)));
            }
            finally { ZNetScene.instance.m_prefabs.Add(potion); }
        }

        [Fact]
        public void TerrainOps_AreFoundByPrefabHashAndAddedOnce()
        {
            foreach (var name in Names)
            {
                // The op loaded from the bundle must be the very instance registered under each
                // name. A second UpdateRegisters must leave the count unchanged.
                Assert.Same(MyDirtyHoeMod.dirtyhoe.LoadAsset<GameObject>(name).GetComponent<TerrainOp>(), Registered(name));
            }
            int count = ObjectDB.instance.m_terrainOps.Count;
            ObjectDB.instance.UpdateRegisters();
            Assert.Equal(count, ObjectDB.instance.m_terrainOps.Count);
        }

        [Fact]
        public void TerrainOps_ObjectDBBeforeTheBundle_RegistersThemOnTheNextRebuild()
        {
            var bundle = MyDirtyHoeMod.dirtyhoe;
            // Clearing _ours and the bundle makes ObjectDB wake with nothing to register. After
            // the bundle is restored, the next UpdateRegisters must find mm_flatten.
            AccessTools.Field(typeof(TerrainOpRegistry), "_ours").SetValue(null, null);
            MyDirtyHoeMod.dirtyhoe = null;
            try { new GameObject("_ObjectDB").AddComponent<ObjectDB>(); }
            finally { MyDirtyHoeMod.dirtyhoe = bundle; }
            ObjectDB.instance.UpdateRegisters();
            Registered("mm_flatten");
        }

        [Fact]
        public void PlacedRadius_ReachesTheReceivingSide()
        {
            // A placed radius of 6 must come out of Deserialize as 6.
            Assert.Equal(6f, TerrainOp.Settings.Deserialize(SendFlatten(6)).m_levelRadius);
        }

        [Fact]
        public void RadiusWire_TailRules()
        {
            // The plain size is the settings without the 8-byte tail. A placed radius of 4 matches
            // the registered one and adds no tail, and with the mod disabled even 6 adds none.
            int plain = FlattenWithTail(0, 0).Size() - 8;
            Assert.Equal(plain, SendFlatten(4).Size());
            MainConfig.modEnabled.Value = false;
            try { Assert.Equal(plain, SendFlatten(6).Size()); }
            finally { MainConfig.modEnabled.Value = true; }

            var wrongMagic = FlattenWithTail(123, 5);
            // With the wrong magic, the registered radius 4 is kept and the read position stays at
            // the plain size, so the tail is left unread.
            Assert.Equal(4f, TerrainOp.Settings.Deserialize(wrongMagic).m_levelRadius);
            Assert.Equal(plain, wrongMagic.GetPos());

            // With the right magic, a delta of -100 yields a radius of 0, not a negative one.
            Assert.Equal(0f, TerrainOp.Settings.Deserialize(FlattenWithTail(RadiusWire.Magic, -100)).m_levelRadius);
        }
    }
}
