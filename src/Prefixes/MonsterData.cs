/*
 * Harmony prefixes on MonsterData that change only bot monsters. For a human-controlled monster
 * each one returns true, so the game's method runs unchanged. A hosting bot may place a totem only
 * when Creature's state reader reports NONE or PATHING_TO_SURVIVOR, or when it is not losing endurance
 * and the nearest catchable survivor is at least 20 units away. For bots, skill upkeep is done
 * here in full: every cooldown advances each frame and, in classic mode, stat buffs are refreshed,
 * and then the original is skipped.
 */
namespace BetterCreatureAI.Prefixes;
using HarmonyLib;
using Milkstone.Logic.Buffs;
using Milkstone.Utils;

using UnityEngine;

using static BetterCreatureAI.Creature;

public static class MonsterData
{
    [HarmonyPrefix]
    [HarmonyPatch(nameof(global::MonsterData.PlaceTotem))]

    public static bool PlaceTotem(global::MonsterData __instance)
    {
        if (!__instance.Controller.IsBot)
            return true;

        // Clients fall back to the game's method, so the placement filter below applies only where
        // this machine hosts or no network manager exists.
        if (MilkNetworkManager.singleton != null && !MilkNetworkManager.singleton.IsHost)
        {
            return true;
        }

        // Evaluates as (NONE or PATHING_TO_SURVIVOR) || (!IsLosingEndurance && distance >= 20).
        // Example: a bot in another state, not losing endurance, with the nearest survivor 25
        // units away gets true and places the totem; at 15 units it gets false and placement is
        // skipped.
        return state.Invoke((__instance.Controller.Movement as global::MonsterBotEntityMovement)!) is global::MonsterBotEntityMovement.MonsterStates.NONE or
                                                                                              global::MonsterBotEntityMovement.MonsterStates.PATHING_TO_SURVIVOR ||
                                                                                                !__instance.Controller.Data.IsLosingEndurance &&
                                                                                                Vector3.Distance(__instance.Controller.transform.position, 
                                                                                                                 __instance.Controller.GetNearestCatchableSurvivor(true, out _)
                                                                                                                 .transform.position) >= 20;
    }

    [HarmonyPrefix]
    [HarmonyPatch(nameof(global::MonsterData.updateSkills), MethodType.Normal)]
    public static bool updateSkills(ref BuffFloat ___classicPowerBuff, ref BuffFloat ___classicStrengthBuff, ref LimitedFloat[] ___powerCooldowns, ref LimitedFloat ___sharedPowerCooldown, ref float ___sharedPowerCooldownTime, global::MonsterData __instance)
    {
        if (!__instance.Controller.IsBot)
            return true;

        // Each cooldown grows by elapsed time divided by its period, so it gains one unit per full
        // period. With a 10 second interval, a 0.016 s frame adds 0.0016.
        __instance.CompassCooldown.Value += Time.deltaTime / __instance.CompassUseInterval;
        // The teleport period is 75 seconds, scaled by a factor taken from the current survivor
        // count.
        __instance.TeleportCooldown.Value += Time.deltaTime / (75 * GameGlobals.MonsterSkillCooldownFactor(StageScript.Instance.CurrentSurvivorCount));
        // Cast speed multiplies the rate, so at CastSpeed 2 the shared cooldown fills in half of
        // its set time.
        ___sharedPowerCooldown.Value += Time.deltaTime * __instance.CastSpeed.Value / ___sharedPowerCooldownTime;
        // Slots 0 to 3 are cast to MonsterPowerIndices to look up each power's own period, so the
        // array must hold at least four entries.
        for (int i = 0; i < 4; i++)
        {
            ___powerCooldowns[i].Value += Time.deltaTime / __instance.GetPowerCooldownTime((MonsterPowerIndices)i);
        }
        // Classic mode derives buffs from Power and Strength, then refreshes the final values of
        // five stats.
        if (GameModesHelper.IsClassic(StageScript.Instance.GameMode))
        {
            ___classicPowerBuff.Value = GameGlobals.Classic_GetPowerBuffValue(__instance.Power.Value);
            ___classicStrengthBuff.Value = GameGlobals.Classic_GetStrengthBuffValue(__instance.Strength.Value);
            __instance.Speed.UpdateFinalValue();
            __instance.Totems.UpdateFinalValue();
            __instance.Instinct.UpdateFinalValue();
            __instance.Resistance.UpdateFinalValue();
            __instance.Horror.UpdateFinalValue();
        }
        return false;
    }
}
