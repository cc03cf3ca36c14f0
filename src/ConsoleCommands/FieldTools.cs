/*
 * Two console commands clear objects within a configured distance of the local player by
 * destroying their network views. remove_forestry sweeps every loaded tree, every destructible of
 * the default or tree type and every pickable inside forestRadius. remove_pieces first reassigns
 * nearby building pieces to the local player through GetNearbySPieces. It then destroys the pieces
 * within pieceRadius whose creator is the local player. Both commands need a local player in the
 * world when run.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Jotunn.Entities;

namespace MyDirtyHoe.ConsoleCommands
{
    public class RemoveForestry : ConsoleCommand
    {
        public override string Name => "remove_forestry";

        /// <summary>
        /// The radius in the help text is read from config each time Help is accessed.
        /// </summary>
        public override string Help => "removes trees, shrubs, rocks etc in a " + MainConfig.forestRadius.Value + "m radius";

        public override void Run(string[] args)
        {
            Game.instance.GetPlayerProfile().GetPlayerID();
            var lp = Player.m_localPlayer;
            // Every loaded instance of each type is collected up front and then filtered by
            // distance, so the cost grows with the number of loaded objects.
            var trees = Object.FindObjectsOfType<TreeBase>();
            var destructibles = Object.FindObjectsOfType<Destructible>();
            var pickables = Object.FindObjectsOfType<Pickable>();

            //destroy trees
            for (var i = 0; i < trees.Length; i++)
            {
                // The test is strict, so an object exactly at the radius is kept.
                if (Vector3.Distance(trees[i].transform.position, lp.transform.position) < MainConfig.forestRadius.Value)
                {
                    trees[i].GetComponent<ZNetView>().Destroy();
                }
            }
            //destory rocks & stumps
            for (var i = 0; i < destructibles.Length; i++)
            {
                // Destructibles of any other type are left alone, whatever their distance.
                if(destructibles[i].m_destructibleType == DestructibleType.Default || destructibles[i].m_destructibleType == DestructibleType.Tree)
                {
                    if (Vector3.Distance(destructibles[i].transform.position, lp.transform.position) < MainConfig.forestRadius.Value)
                    {
                        destructibles[i].GetComponent<ZNetView>().Destroy();
                    }
                }
            }
            //destory bushes & berries
            for (var i = 0; i < pickables.Length; i++)
            {
                if (Vector3.Distance(pickables[i].transform.position, lp.transform.position) < MainConfig.forestRadius.Value)
                {
                    pickables[i].GetComponent<ZNetView>().Destroy();
                }
            }
        }
    }

    public class RemovePieces : ConsoleCommand
    {
        public override string Name => "remove_pieces";

        public override string Help => "removes all structures around the player in a " + MainConfig.pieceRadius.Value + "m radius";

        public override void Run(string[] args)
        {
            var p = Object.FindObjectsOfType<Piece>();
            Game.instance.GetPlayerProfile().GetPlayerID();
            var lp = Player.m_localPlayer;
            // This must run before the loop, because setting the creator here is what makes
            // IsCreator true for nearby pieces placed by other players.
            GetNearbySPieces();
            for (var i = 0; i < p.Length; i++)
            {
                // Pieces with category 0 are not reassigned, so they are removed only if the local
                // player already created them.
                if (p[i].IsCreator() && Vector3.Distance(p[i].transform.position, lp.transform.position) < MainConfig.pieceRadius.Value)
                {
                    p[i].GetComponent<ZNetView>().Destroy();
                }
            }
        }

        public static List<Vector3> treeRadiuses = new List<Vector3>();
        public static List<Piece> sPieces = new List<Piece>();

        static private void GetNearbySPieces()
        {
            var lp = Player.m_localPlayer;
            // sPieces is static and shared, so it is emptied before GetAllPiecesInRadius appends
            // the pieces it finds.
            sPieces.Clear();
            Piece.GetAllPiecesInRadius(lp.transform.position, MainConfig.pieceRadius.Value, sPieces);
            // Filtering replaces the list with a new one, and the next call clears that new list.
            sPieces = sPieces.Where(p => p.m_category > Piece.PieceCategory.Misc).ToList();
            foreach (Piece piece in sPieces)
            {
                piece.SetCreator(Game.instance.GetPlayerProfile().GetPlayerID(), Splatform.PlatformManager.DistributionPlatform.LocalUser.PlatformUserID);
            }
        }


    }
}
