/*
 * Replaces the monster's skill update and totem placement with prefixes that return false, so
 * neither original method runs.
 */
using System;
using UnityEngine;
using Pathfinding;
using HarmonyLib;
using Milkstone.Utils;
using Milkstone.Logic.Buffs;
namespace BetterCreatureAI.Prefixes
{
    public static class MonsterData
    {
        /// <summary>
        /// On each call, writes 1 and 3.0 into the private teleport and compass cooldown times, and
        /// these values are used in place of whatever updateSkills would compute.
        /// </summary>
        public static bool updateSkills(MonsterController controller)
        {
            controller.Data.GetType().GetField("teleportCooldownTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(controller.Data, 1);
            controller.Data.GetType().GetField("compassCooldownTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(controller.Data, 3.0f);
            return false;
        }
        /// <summary>
        /// Returns early when the totem isn't ready or the monster is hiding; otherwise it only
        /// raises OnStartPlaceTotem, and only when callHook is true.
        /// </summary>
        public static bool PlaceTotem(global::MonsterData __instance, bool callHook = true)
        {
            if (!__instance.IsTotemReady || __instance.Controller.IsHiding) return false;
            if (callHook)
            {
                AccessTools.FieldRefAccess<global::MonsterData, Action>("OnStartPlaceTotem")(__instance)?.Invoke();
            }
            return false;
        }
    }
}
