/*
 * Holds prefixes for the monster bot's movement handlers. A shared prefix cancels handlers
 * outright, another starts the Think coroutine in place of the path logic, and a third uses the
 * second power when noise is detected and a survivor carries a slam effect.
 */
using HarmonyLib;
using UnityEngine;
using System.Linq;
using Pathfinding;
namespace BetterCreatureAI.Prefixes
{
    public static class MonsterBotEntityMovement
    {
        /// <summary>
        /// Returning false makes Harmony skip each original method this prefix is attached to.
        /// </summary>
        public static bool _() => false;
        public static bool MonsterPathLogic(global::MonsterBotEntityMovement __instance)
        {
            if (!StageScript.Instance.IsPlayState) return false;
            // Think takes over from the original path logic and runs on the bot's own
            // MonoBehaviour.
            __instance.StartCoroutine(Creature.Think(__instance));
            return false;
        }
        /// <summary>
        /// On noise, finds the nearest survivor carrying a FixedSlamEffectScript. If one exists, it
        /// triggers POWER2, first stunning through PlayerGrabbed when that survivor is within 10
        /// units. The original handler never runs.
        /// </summary>
        public static bool BotEntityMovement_OnNoiseDetected(global::MonsterBotEntityMovement __instance)
        {
            if (StageScript.Instance.IsPlayState)
            {
                var dizzySurvivors = StageScript.Instance.Survivors.FindAll(survivor => survivor.GetComponent<FixedSlamEffectScript>() != null);
                var fixedSlamEffect = dizzySurvivors.Count > 0 ? dizzySurvivors.OrderBy(survivor => Vector3.Distance(__instance.Controller.transform.position, survivor.transform.position)).First() : null;
                if (fixedSlamEffect != null)
                {
                    if (Vector3.Distance(__instance.Controller.transform.position, fixedSlamEffect.transform.position) < 10f)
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
        /// Returns void, so Harmony still runs the original handler afterward.
        /// </summary>
        public static void BotEntityMovement_OnTotemDetectedSurvivors(global::MonsterBotEntityMovement __instance)
        {
        }
    }
}
