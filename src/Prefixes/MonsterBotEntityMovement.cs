/*
 * Holds prefixes for the monster bot's movement handlers. A shared prefix cancels handlers
 * outright, another starts the Think coroutine in place of the path logic, and a third uses the
 * second power when noise is detected and a survivor carries a slam effect.
 *
 * Harmony prefixes that take over parts of the bot monster's movement component. Every one returns
 * false, so Harmony always skips the game's own method. A noise or a totem alert moves an idle bot
 * into PATHING_TO_SURVIVOR and sends it along a new path to the source, while teleport starts are
 * dropped. The movement coroutine is replaced by Creature.Think only when no network manager
 * exists or this machine hosts; on clients __result is not assigned.
 */
using HarmonyLib;
using UnityEngine;
using System.Linq;
using Pathfinding;
using System.Collections;
using BetterCreatureAI.Intelligence;
using static global::MonsterBotEntityMovement;
namespace BetterCreatureAI.Prefixes
{
    public static class MonsterBotEntityMovement
    {
        /// <summary>
        /// On noise, finds the nearest survivor carrying a FixedSlamEffectScript. If one exists, it
        /// triggers POWER2, first stunning through PlayerGrabbed when that survivor is within 10
        /// units. The noise prefix runs it after its own reaction.
        /// </summary>
        public static bool SlamEffectNoiseDetected(global::MonsterBotEntityMovement __instance)
        {
            if (StageScript.Instance.IsPlayState)
            {
                var slammedSurvivors = StageScript.Instance.Survivors.FindAll(survivor => survivor.GetComponent<FixedSlamEffectScript>() != null);
                var slammedSurvivor = slammedSurvivors.Count > 0 ? slammedSurvivors.OrderBy(survivor => Vector3.Distance(__instance.Controller.transform.position, survivor.transform.position)).First() : null;
                if (slammedSurvivor != null)
                {
                    if (Vector3.Distance(__instance.Controller.transform.position, slammedSurvivor.transform.position) < 10f)
                    {
                        __instance.Controller.Data.PlayerGrabbed((int)PlayerGrabScript.PlayerGra.STUNNED);
                    }
                    Creature.StartUsePower(__instance.Controller.Data, MonsterPowerIndices.POWER2);
                    __instance.Controller.Data.UsePower(MonsterPowerIndices.POWER2);
                }
            }
            return false;
        }
        /// <summary>
        /// Returns false, so wherever this prefix is applied Harmony skips the original method.
        /// </summary>
        [HarmonyPrefix]
        public static bool _()
        {
            return false;
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(global::MonsterBotEntityMovement.OnNoiseDetected))]
        public static bool BotEntityMovement_OnNoiseDetected(ref MonsterStates ___state, Vector3 __0, EntityController __2, global::MonsterBotEntityMovement __instance)
        {
            // Only an idle bot reacts. A bot in any other state keeps its state and path. The
            // slam-effect reaction runs either way, and the original handler is skipped.
            if (___state is MonsterStates.NONE)
            {
                ___state = MonsterStates.PATHING_TO_SURVIVOR;
                // The path runs from the bot's own position to the entity passed as the third
                // argument, and that entity's position is given again as the destination.
                Creature.Pathfind(__instance, Pathfinding.ABPath.Construct(__instance.Controller.transform.position, __2.transform.position, null), __2.transform.position);
            }
            return SlamEffectNoiseDetected(__instance);
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(global::MonsterBotEntityMovement.OnStartTeleport))]

        public static bool BotEntityMovement_OnStartTeleport(ref MonsterStates ___state, global::MonsterData.TeleportReason __0, global::MonsterBotEntityMovement __instance)
        {
            // Returning false with no other work means the bot never begins a teleport through this
            // handler.
            return false;
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(global::MonsterBotEntityMovement.OnTotemDetectedSurvivors))]

        public static bool BotEntityMovement_OnTotemDetectedSurvivors(ref MonsterStates ___state, Totem __0, global::MonsterBotEntityMovement __instance)
        {
            if (___state is MonsterStates.NONE)
            {
                ___state = MonsterStates.PATHING_TO_SURVIVOR;
                // Same reaction as a noise, but the destination is the totem that saw survivors.
                Creature.Pathfind(__instance, Pathfinding.ABPath.Construct(__instance.Controller.transform.position, __0.transform.position, null), __0.transform.position);
            }
            return false;
        }

        [HarmonyPrefix]
        [HarmonyPatch(nameof(global::MonsterBotEntityMovement.MonsterPathLogic))]

        public static bool MonsterPathLogic(global::MonsterBotEntityMovement __instance, ref IEnumerator __result)
        {
            // A null network manager counts as hosting, so offline play also uses the custom logic.
            if (MilkNetworkManager.singleton != null && !MilkNetworkManager.singleton.IsHost)
            {
                return false;
            }

            __result = Creature.Think(__instance);
            return false;
        }
    }
}
