/*
 * Replaces the bot's FixedUpdate steering and the intro coroutine with Harmony prefixes that
 * return false, so neither original method runs.
 */
using Milkstone.Logic.Buffs;
using Milkstone.Utils;
using Pathfinding;
using UnityEngine;
namespace BetterCreatureAI.Prefixes
{
    public static class BotEntityMovement
    {
        /// <summary>
        /// Steers a bot along its path each physics step. Harmony binds the triple-underscore
        /// parameters to the instance's private fields by reference. The bot aims at its current
        /// waypoint and moves on to the next once within 0.5 units on the XZ plane, dropping the
        /// path after the last one. With no path it heads for targetPosition until within 0.1
        /// units, and outside the play state nothing is updated.
        /// </summary>
        public static bool FixedUpdate(ref float ___Speed, ref Path ___currentPath, ref int ___currentWaypoint, ref Vector3? ___targetPosition, ref float ___targetSpeed, ref float ___targetSpeedVel, ref Vector2 ___movement, ref Vector2 ___aim, global::BotEntityMovement __instance)
        {
            if (!StageScript.Instance.IsPlayState)
                return false;
            Vector3? destination = null;
            if (___currentPath != null)
            {
                destination = ___currentPath.vectorPath[___currentWaypoint];
                if (Vector2.Distance(__instance.transform.position._XZ(), ___currentPath.vectorPath[___currentWaypoint]._XZ()) < 0.5f)
                {
                    ___currentWaypoint++;
                    if (___currentWaypoint >= ___currentPath.vectorPath.Count)
                    {
                        ___currentWaypoint = 0;
                        ___currentPath = null;
                        destination = null;
                    }
                }
            }
            if (destination == null && ___targetPosition.HasValue && Vector2.Distance(__instance.transform.position._XZ(), ___targetPosition.Value._XZ()) > 0.1f)
                destination = ___targetPosition.Value;
            if (destination.HasValue)
            {
                // The speed eases toward Speed with a 0.25 smoothing time. The flattened,
                // normalized direction is scaled by it and turned into local space, so movement
                // holds the sideways and forward components.
                ___targetSpeed = Mathf.SmoothDamp(___targetSpeed, ___Speed, ref ___targetSpeedVel, 0.25f);
                Vector3 direction = destination.Value - __instance.transform.position;
                direction.y = 0f;
                direction.Normalize();
                direction *= ___targetSpeed;
                Vector3 localDirection = __instance.transform.InverseTransformDirection(direction);
                ___movement = new Vector2(localDirection.x, localDirection.z);
                ___aim = new Vector2(___movement.x * 3f, localDirection.y * 2f);
            }
            else
                ___targetSpeed = 0f;
            return false;
        }
    }
    public static class IntroScript
    {
        public static System.Collections.IEnumerator SkipFrame()
        {
            yield return null;
            yield break;
        }
        /// <summary>
        /// Skips the intro: sends OnIntroFinished to the component's GameObject, disables the
        /// component, and returns a coroutine that yields one frame and ends, in place of the
        /// original.
        /// </summary>
        public static bool Intro(object __instance, ref System.Collections.IEnumerator __result)
        {
            (__instance as MonoBehaviour).gameObject.SendMessage("OnIntroFinished", SendMessageOptions.DontRequireReceiver);
            (__instance as MonoBehaviour).enabled = false;
            __result = SkipFrame();
            return false;
        }
    }
}
