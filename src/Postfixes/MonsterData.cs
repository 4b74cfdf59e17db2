/*
 * Runs after MonsterData.Update and changes nothing.
 */
using UnityEngine;
using Milkstone.Utils;
namespace BetterCreatureAI.Postfixes
{
    public static class MonsterData
    {
        public static void Update(global::MonsterData __instance)
        {
        }
    }
}
