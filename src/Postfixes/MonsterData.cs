/*
 * Postfix on MonsterData.Update that adds each frame's time to a counter and resets the counter to
 * zero once it reaches half a second.
 */
namespace BetterCreatureAI.Postfixes;

using HarmonyLib;
using Milkstone.Logic.Buffs;
using Milkstone.Utils;


using UnityEngine;
using BetterCreatureAI.Intelligence;

public static class MonsterData
{
    /// <summary>
    /// This field is static, so every MonsterData instance adds to the same counter.
    /// </summary>
    public static float lastUpdate;
    [HarmonyPostfix]
    [HarmonyPatch(nameof(global::MonsterData.Update), MethodType.Normal)]
    public static void Update(LimitedFloat[] ___powerCooldowns, global::MonsterData __instance)
    {
        lastUpdate += Time.deltaTime;
        if (lastUpdate >= 0.5f) // Throttle the updates.
        {
            lastUpdate = 0;
        }
    }
}
