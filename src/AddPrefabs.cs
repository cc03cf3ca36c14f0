/*
 * Registers the mod's terrain and paint pieces with Jotunn's PieceManager, all in the
 * "_DirtyHoePieceTable" piece table. LoadPrefabs first builds three shared place-sound lists in
 * AddFX and then calls one method per piece. Each of those methods loads a prefab from
 * MyDirtyHoeMod.dirtyhoe and wraps it in a CustomPiece with a category and, for some pieces, a
 * Stone cost. It then sets the prefab's Piece place effect to one of the shared lists and adds the
 * piece. The effect fields must therefore be filled before any piece method runs, and _customPiece
 * is overwritten by every call.
 */
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace MyDirtyHoe
{
    internal class AddPrefabs
    {
        /// <summary>
        /// Three place-sound lists, each wrapping a single sound prefab; they stay null until AddFX
        /// has run, so a piece registered earlier would get a null place effect.
        /// </summary>
        public static EffectList buildHoe;
        public static EffectList buildCultivater;
        public static EffectList buildStone;
        /// <summary>
        /// Scratch slot reused by every Add method; after LoadPrefabs it holds only the last piece
        /// registered, the grass paint.
        /// </summary>
        public static CustomPiece _customPiece;
        public static void LoadPrefabs()
        {
            // Runs first because every piece method below reads buildHoe, buildCultivater or
            // buildStone.
            AddFX();

            // Terrain tools placed in the Misc category: smooth, flatten, lower, raise and the two
            // cultivate variants.
            AddSmooth();
            AddFlatten();
            AddLower();
            AddRaise();
            AddCultivateSmooth();
            AddCultivateFlatten();

            // Paved and path tools, also in Misc.
            AddHoePavedSmooth();
            AddHoePavedFlatten();
            AddHoeDirtPath();

            // Paint pieces, placed under the Paint category.
            AddPaintDirt();
            AddPaintCultivate();
            AddPaintPaved();
            AddPaintGrass();
        }

        //fx
        public static void AddFX()
        {
            // Each sound is looked up by prefab name in Jotunn's prefab cache, and the lists below
            // are built from whatever that lookup returns.
            var fxBuildHoe = PrefabManager.Cache.GetPrefab<GameObject>("sfx_build_hoe");
            var fxBuildCultivate = PrefabManager.Cache.GetPrefab<GameObject>("sfx_build_cultivator");
            var fxBuildStone = PrefabManager.Cache.GetPrefab<GameObject>("sfx_build_hammer_stone");

            buildHoe = new EffectList { m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = fxBuildHoe } } };
            buildCultivater = new EffectList { m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = fxBuildCultivate } } };
            buildStone = new EffectList { m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = fxBuildStone } } };
        }

        //pieces
        public static void AddSmooth()
        {
            var piecePrefab = MyDirtyHoeMod.dirtyhoe.LoadAsset<GameObject>("mm_smooth");
            // Free piece, since no Requirements are given.
            _customPiece = new CustomPiece(piecePrefab, true, new PieceConfig { PieceTable = "_DirtyHoePieceTable", Category = "Misc" });
            // GetComponent returns null when the asset has no Piece, so this line throws unless
            // the prefab carries one; the same holds in every method below.
            piecePrefab.GetComponent<Piece>().m_placeEffect = buildHoe;
            PieceManager.Instance.AddPiece(_customPiece);
        }
        public static void AddFlatten()
        {
            var piecePrefab = MyDirtyHoeMod.dirtyhoe.LoadAsset<GameObject>("mm_flatten");
            _customPiece = new CustomPiece(piecePrefab, true, new PieceConfig { PieceTable = "_DirtyHoePieceTable", Category = "Misc" });
            piecePrefab.GetComponent<Piece>().m_placeEffect = buildHoe;
            PieceManager.Instance.AddPiece(_customPiece);
        }
        public static void AddLower()
        {
            var piecePrefab = MyDirtyHoeMod.dirtyhoe.LoadAsset<GameObject>("mm_lower");
            _customPiece = new CustomPiece(piecePrefab, true, new PieceConfig { PieceTable = "_DirtyHoePieceTable", Category = "Misc" });
            // Lowering uses the stone hammer sound, and it is the only piece given buildStone.
            piecePrefab.GetComponent<Piece>().m_placeEffect = buildStone;
            PieceManager.Instance.AddPiece(_customPiece);
        }
        public static void AddRaise()
        {
            var piecePrefab = MyDirtyHoeMod.dirtyhoe.LoadAsset<GameObject>("mm_raise");
            // With resourceCosts on, each raise costs 2 Stone; with it off, the piece is free.
            if (MainConfig.resourceCosts.Value == true)
                _customPiece = new CustomPiece(piecePrefab, true, new PieceConfig { PieceTable = "_DirtyHoePieceTable", Category = "Misc", Requirements = new[] { new RequirementConfig { Item = "Stone", Amount = 2 } } }); // Resources cost
            else
                _customPiece = new CustomPiece(piecePrefab, true, new PieceConfig { PieceTable = "_DirtyHoePieceTable", Category = "Misc" }); // Admin cheat

            piecePrefab.GetComponent<Piece>().m_placeEffect = buildHoe;
            PieceManager.Instance.AddPiece(_customPiece);
        }
        public static void AddCultivateSmooth()
        {
            var piecePrefab = MyDirtyHoeMod.dirtyhoe.LoadAsset<GameObject>("mm_cultivate_smooth");
            _customPiece = new CustomPiece(piecePrefab, true, new PieceConfig { PieceTable = "_DirtyHoePieceTable", Category = "Misc" });
            // Cultivate pieces play the cultivator sound, as do all four paint pieces.
            piecePrefab.GetComponent<Piece>().m_placeEffect = buildCultivater;
            PieceManager.Instance.AddPiece(_customPiece);
        }
        public static void AddCultivateFlatten()
        {
            var piecePrefab = MyDirtyHoeMod.dirtyhoe.LoadAsset<GameObject>("mm_cultivate_flatten");
            _customPiece = new CustomPiece(piecePrefab, true, new PieceConfig { PieceTable = "_DirtyHoePieceTable", Category = "Misc" });
            piecePrefab.GetComponent<Piece>().m_placeEffect = buildCultivater;
            PieceManager.Instance.AddPiece(_customPiece);
        }

        //pieces paved
        public static void AddHoePavedSmooth()
        {
            var piecePrefab = MyDirtyHoeMod.dirtyhoe.LoadAsset<GameObject>("mm_paved_smooth");
            // Costs 1 Stone only when resourceCosts is on; the paved flatten piece and the paved
            // paint follow the same rule.
            if (MainConfig.resourceCosts.Value == true)
                _customPiece = new CustomPiece(piecePrefab, true, new PieceConfig { PieceTable = "_DirtyHoePieceTable", Category = "Misc", Requirements = new[] { new RequirementConfig { Item = "Stone", Amount = 1 } } }); // Resources cost
            else
                _customPiece = new CustomPiece(piecePrefab, true, new PieceConfig { PieceTable = "_DirtyHoePieceTable", Category = "Misc" }); // Admin cheat

            piecePrefab.GetComponent<Piece>().m_placeEffect = buildHoe;
            PieceManager.Instance.AddPiece(_customPiece);
        }
        public static void AddHoePavedFlatten()
        {
            var piecePrefab = MyDirtyHoeMod.dirtyhoe.LoadAsset<GameObject>("mm_paved_flatten");
            if (MainConfig.resourceCosts.Value == true)
                _customPiece = new CustomPiece(piecePrefab, true, new PieceConfig { PieceTable = "_DirtyHoePieceTable", Category = "Misc", Requirements = new[] { new RequirementConfig { Item = "Stone", Amount = 1 } } }); // Resources cost
            else
                _customPiece = new CustomPiece(piecePrefab, true, new PieceConfig { PieceTable = "_DirtyHoePieceTable", Category = "Misc" }); // Admin cheat

            piecePrefab.GetComponent<Piece>().m_placeEffect = buildHoe;
            PieceManager.Instance.AddPiece(_customPiece);
        }
        public static void AddHoeDirtPath()
        {
            // The dirt path has no cost in either setting.
            var piecePrefab = MyDirtyHoeMod.dirtyhoe.LoadAsset<GameObject>("mm_dirt_path");
            _customPiece = new CustomPiece(piecePrefab, true, new PieceConfig { PieceTable = "_DirtyHoePieceTable", Category = "Misc" });
            piecePrefab.GetComponent<Piece>().m_placeEffect = buildHoe;
            PieceManager.Instance.AddPiece(_customPiece);
        }

        //pieces paints
        public static void AddPaintDirt()
        {
            var piecePrefab = MyDirtyHoeMod.dirtyhoe.LoadAsset<GameObject>("mm_paint_dirt");
            _customPiece = new CustomPiece(piecePrefab, true, new PieceConfig { PieceTable = "_DirtyHoePieceTable", Category = "Paint" });
            piecePrefab.GetComponent<Piece>().m_placeEffect = buildCultivater;
            PieceManager.Instance.AddPiece(_customPiece);
        }
        public static void AddPaintCultivate()
        {
            var piecePrefab = MyDirtyHoeMod.dirtyhoe.LoadAsset<GameObject>("mm_paint_cultivate");
            _customPiece = new CustomPiece(piecePrefab, true, new PieceConfig { PieceTable = "_DirtyHoePieceTable", Category = "Paint" });
            piecePrefab.GetComponent<Piece>().m_placeEffect = buildCultivater;
            PieceManager.Instance.AddPiece(_customPiece);
        }
        public static void AddPaintPaved()
        {
            var piecePrefab = MyDirtyHoeMod.dirtyhoe.LoadAsset<GameObject>("mm_paint_paved");
            // The only Paint piece with a cost: 1 Stone when resourceCosts is on.
            if (MainConfig.resourceCosts.Value == true)
                _customPiece = new CustomPiece(piecePrefab, true, new PieceConfig { PieceTable = "_DirtyHoePieceTable", Category = "Paint", Requirements = new[] { new RequirementConfig { Item = "Stone", Amount = 1 } } }); // Resources cost
            else
                _customPiece = new CustomPiece(piecePrefab, true, new PieceConfig { PieceTable = "_DirtyHoePieceTable", Category = "Paint" }); // Admin cheat

            piecePrefab.GetComponent<Piece>().m_placeEffect = buildCultivater;
            PieceManager.Instance.AddPiece(_customPiece);
        }
        public static void AddPaintGrass()
        {
            var piecePrefab = MyDirtyHoeMod.dirtyhoe.LoadAsset<GameObject>("mm_paint_grass");
            _customPiece = new CustomPiece(piecePrefab, true, new PieceConfig { PieceTable = "_DirtyHoePieceTable", Category = "Paint" });
            piecePrefab.GetComponent<Piece>().m_placeEffect = buildCultivater;
            PieceManager.Instance.AddPiece(_customPiece);
        }
    }
}
