/*
 * Drives the bot monster's decisions as coroutines that read and write its private movement fields
 * through Harmony field references. Think is started from the MonsterPathLogic prefix and launches
 * Prioritize, which about every quarter second picks the closest eligible survivor by path length
 * and sets targetSurvivor and the PATHING_TO_SURVIVOR state. Think reads that state each frame to
 * repath toward the survivor, walk to powerups, wander to goals, teleport or use the compass. The
 * two coroutines share state and targetSurvivor, and Prioritize clears both while the monster is
 * catching or teleporting. Pathfind and Distance wrap the A* seeker and path length, and
 * StartUsePower sets a power's private cooldown fields through reflection.
 */
using HarmonyLib;
namespace BetterCreatureAI
{
    public static class Creature
    {
        /// <summary>
        /// Each FieldRef reaches a private field of the game's classes by name and returns a ref,
        /// so an assignment such as state(__instance) = ... writes straight into that object.
        /// </summary>
        public static readonly AccessTools.FieldRef<MonsterController, System.Action> OnUseCompass = AccessTools.FieldRefAccess<MonsterController, System.Action>("OnUseCompass");
        public static readonly AccessTools.FieldRef<BotEntityMovement, Pathfinding.Path> currentPath = AccessTools.FieldRefAccess<BotEntityMovement, Pathfinding.Path>("currentPath");
        public static readonly AccessTools.FieldRef<BotEntityMovement, Pathfinding.Path> lastAssignedPath = AccessTools.FieldRefAccess<BotEntityMovement, Pathfinding.Path>("lastAssignedPath");
        public static readonly AccessTools.FieldRef<MonsterBotEntityMovement, float> lastPathUpdate = AccessTools.FieldRefAccess<MonsterBotEntityMovement, float>("lastPathUpdate");
        public static readonly AccessTools.FieldRef<BotEntityMovement, UnityEngine.Vector3?> targetPosition = AccessTools.FieldRefAccess<BotEntityMovement, UnityEngine.Vector3?>("targetPosition");
        public static readonly AccessTools.FieldRef<BotEntityMovement, Seeker> seeker = AccessTools.FieldRefAccess<BotEntityMovement, Seeker>("seeker");
        public static readonly AccessTools.FieldRef<MonsterBotEntityMovement, MonsterBotEntityMovement.MonsterStates> state = AccessTools.FieldRefAccess<MonsterBotEntityMovement, MonsterBotEntityMovement.MonsterStates>("state");
        public static readonly AccessTools.FieldRef<MonsterData, float> stateStartTime = AccessTools.FieldRefAccess<MonsterData, float>("stateStartTime");
        public static readonly AccessTools.FieldRef<MonsterBotEntityMovement, SurvivorController> targetSurvivor = AccessTools.FieldRefAccess<MonsterBotEntityMovement, SurvivorController>("targetSurvivor");
        /// <summary>
        /// Estimates whether the monster closes the gap before its endurance runs out. The catch
        /// time is distance divided by the speed difference, and the limit is Endurance.Value
        /// divided by 1/Resistance, which is Endurance times Resistance. For example, distance 10,
        /// monster speed 5 and survivor speed 3 give a time of 5, which is under a limit of 4 × 2 =
        /// 8, so the result is true. A survivor at least as fast as the monster is never caught.
        /// </summary>
        public static bool Catch(MonsterBotEntityMovement __instance, SurvivorController targetSurvivor, float distance)
        {
            float monsterSpeed = GameGlobals.MonsterWalkSpeed(__instance.Controller.Data.Speed,
            __instance.Controller.Data.IsLosingEndurance,
            __instance.Controller.Data.IsDizzy, __instance.Controller.Data.UnderDirectLight,
            __instance.Controller.Data.DizzySpeed, __instance.Controller.Data.IsInvisible,
            __instance.Controller.Data.SpeedBoost, (float)__instance.Controller.Data.GetBuffedStat(MonsterData.BuffedStats.SPEED), __instance.Controller.Data.IsLightSpeedUp);
            // A running survivor's speed is the run speed for its Tiredness times its Speed;
            // otherwise it is Speed times 2.3. Either value is multiplied by 0.88 when the
            // flashlight is off and FlashlightOffSlowdown is set.
            float survivorSpeed = targetSurvivor.Data.IsRunning ? GameGlobals.SurvivorRunSpeed(targetSurvivor.Data.Tiredness) * targetSurvivor.Data.Speed * (!targetSurvivor.Data.FlashlightOn && targetSurvivor.Data.FlashlightOffSlowdown ? 0.88f : 1.0f) : targetSurvivor.Data.Speed * (!targetSurvivor.Data.FlashlightOn && targetSurvivor.Data.FlashlightOffSlowdown ? 0.88f : 1.0f) * 2.3f;
            float time = distance / (monsterSpeed - survivorSpeed);
            return monsterSpeed > survivorSpeed && time < (__instance.Controller.Data.Endurance.Value / (1f / __instance.Controller.Data.Resistance));
        }
        /// <summary>
        /// Measures walking distance rather than straight-line distance. It asks A* for a path and
        /// yields frame by frame until the path is done, then adds the leg from the start to the
        /// first waypoint and each leg between waypoints, and passes the total to callback. Callers
        /// must run it with StartCoroutine and wait on it before reading the value. For example,
        /// waypoints (3,0,0) and (3,0,4) from (0,0,0) give 3 + 4 = 7, and a failed path with no
        /// waypoints gives infinity, so an unreachable survivor is never the closest.
        /// </summary>
        public static System.Collections.IEnumerator Distance(UnityEngine.Vector3 position, UnityEngine.Vector3 destination, System.Action<float> callback)
        {
            float distance = 0;
            Pathfinding.ABPath path = Pathfinding.ABPath.Construct(position, destination);
            AstarPath.StartPath(path);
            while (!path.IsDone())
            {
                yield return null;
            }
            for (int i = 0; i < path.vectorPath.Count; i++)
            {
                distance += i == 0 ? UnityEngine.Vector3.Distance(position, path.vectorPath[i]) : UnityEngine.Vector3.Distance(path.vectorPath[i - 1], path.vectorPath[i]);
            }
            callback(path.vectorPath.Count > 0 ? distance : float.PositiveInfinity);
            yield break;
        }
        /// <summary>
        /// Replaces the bot's path: it stores the path as lastAssignedPath, stores the optional
        /// target position (null clears it) and starts the seeker on it. Recording Time.time in
        /// lastPathUpdate lets Think's pursuit loop repath only after 0.75 seconds have passed.
        /// </summary>
        public static void Pathfind(MonsterBotEntityMovement __instance, Pathfinding.Path p, UnityEngine.Vector3? targetPosition = null)
        {
            lastAssignedPath(__instance) = p;
            Creature.targetPosition(__instance) = targetPosition;
            seeker(__instance).StartPath(lastAssignedPath(__instance));
            lastPathUpdate(__instance) = UnityEngine.Time.time;
        }
        /// <summary>
        /// An idle teleport is due when the teleport cooldown is full and the nearest catchable
        /// survivor is over 50 units away.
        /// </summary>
        private static bool TeleportIsDue(MonsterBotEntityMovement __instance)
        {
            return __instance.Controller.Data.TeleportCooldown.IsMaxedOut && UnityEngine.Vector3.Distance(__instance.Controller.transform.position, __instance.Controller.GetNearestCatchableSurvivor(true, out _).transform.position) > 50f;
        }
        /// <summary>
        /// Target selection loop that runs for as long as a stage exists.
        /// </summary>
        public static System.Collections.IEnumerator Prioritize(MonsterBotEntityMovement __instance)
        {
            while (StageScript.Instance != null)
            {
                yield return null;
                // Outside the play state nothing is chosen, and the loop keeps polling every
                // frame.
                if (StageScript.Instance.IsPlayState)
                {
                    // While the monster is catching or teleporting, the state and target are
                    // cleared, which ends Think's pursuit loop so a fresh target is chosen
                    // afterward.
                    if (__instance.Controller.Data.IsCatchingOrTeleporting)
                    {
                        state(__instance) = MonsterBotEntityMovement.MonsterStates.NONE;
                        targetSurvivor(__instance) = null;
                    }
                    else
                    {
                        // closestSurvivor holds the best candidate found so far in this scan.
                        SurvivorController? closestSurvivor = null;
                        for (int i = 0; i < StageScript.Instance.Survivors.Count; i++)
                        {
                            SurvivorController incomingSurvivor = StageScript.Instance.Survivors[i];
                            if (incomingSurvivor.Data.IsAlive && !incomingSurvivor.Data.IsGhost)
                            {
                                // A survivor is eligible during the finale, when marked, or when
                                // straight-line distance times Stealth divided by the monster's
                                // Instinct is below 15. For example, 30 units with Stealth 2 and
                                // Instinct 5 score 12 and pass, while 60 units score 24 and fail.
                                if (StageScript.Instance.IsFinale || incomingSurvivor.Data.IsMarked || UnityEngine.Vector3.Distance(incomingSurvivor.transform.position, __instance.Controller.transform.position) * incomingSurvivor.Data.Stealth / __instance.Controller.Data.Instinct < 15f)
                                {
                                    float incomingSurvivorDistance = 0;
                                    float closestSurvivorDistance = 0;
                                    // The first eligible survivor is taken outright, and each
                                    // later one is compared with the current best by path length.
                                    // Each comparison waits for two path computations, so one scan
                                    // spans several frames.
                                    if (closestSurvivor != null)
                                    {
                                        yield return Plugin.Instance.StartCoroutine(Distance(__instance.Controller.transform.position, closestSurvivor.transform.position, delegate (float calculatedDistance)
                                        {
                                            closestSurvivorDistance = calculatedDistance;
                                        }));
                                        yield return Plugin.Instance.StartCoroutine(Distance(__instance.Controller.transform.position, incomingSurvivor.transform.position, delegate (float calculatedDistance)
                                        {
                                            incomingSurvivorDistance = calculatedDistance;
                                        }));
                                        // On a tie the earlier survivor is kept.
                                        if (incomingSurvivorDistance < closestSurvivorDistance)
                                        {
                                            closestSurvivor = StageScript.Instance.Survivors[i];
                                        }
                                    }
                                    else
                                    {
                                        closestSurvivor = StageScript.Instance.Survivors[i];
                                    }
                                }
                            }
                        }
                        // If no survivor was eligible, the previous target stays in place rather
                        // than being cleared.
                        if (closestSurvivor != null)
                        {
                            targetSurvivor(__instance) = closestSurvivor;
                        }
                        // Any target switches the bot into pursuit, which Think's
                        // PATHING_TO_SURVIVOR loop picks up.
                        if (targetSurvivor(__instance) != null && state(__instance) != MonsterBotEntityMovement.MonsterStates.PATHING_TO_SURVIVOR)
                        {
                            state(__instance) = MonsterBotEntityMovement.MonsterStates.PATHING_TO_SURVIVOR;
                        }
                        float distance = 0;
                        if (targetSurvivor(__instance) != null)
                        {
                            yield return Plugin.Instance.StartCoroutine(Distance(__instance.Controller.transform.position, targetSurvivor(__instance).transform.position, delegate (float calculatedDistance)
                            {
                                distance = calculatedDistance;
                            }));
                        }
                        // Waits a quarter second between scans, so the target is reconsidered at
                        // most four times a second, plus the time spent on path computations.
                        yield return new UnityEngine.WaitForSeconds(0.25f);
                        closestSurvivor = null;
                    }
                }
            }
            yield break;
        }
        /// <summary>
        /// Main decision loop, started by the MonsterPathLogic prefix on the bot's own
        /// MonoBehaviour. Each frame in the play state, one branch runs, chosen by whether the
        /// monster is lurking and by the bot state shared with Prioritize. The inner loops yield
        /// until their condition changes, so only one behaviour is active at a time.
        /// </summary>
        public static System.Collections.IEnumerator Think(MonsterBotEntityMovement __instance)
        {
            __instance.StartCoroutine(Prioritize(__instance));
            __instance.StartCoroutine(Intelligence.Skills.Initialize(__instance));
            while (true)
            {
                yield return null;
                if (StageScript.Instance.IsPlayState)
                {
                    // While lurking, the monster teleports once its teleport cooldown is full and
                    // some survivor within 10 units is alive, not lurking and has a usable
                    // flashlight.
                    if (__instance.Controller.Data.State == MonsterData.MonsterStates.LURKING)
                    {
                        bool includesFlashlight = false;
                        for (int i = 0; i < StageScript.Instance.Survivors.Count; i++)
                        {
                            var survivor = StageScript.Instance.Survivors[i];
                            if (survivor.Data.State != SurvivorData.SurvivorStates.LURKING && (survivor.Data.IsAlive && UnityEngine.Vector3.Distance(__instance.Controller.transform.position, survivor.transform.position) <= 10f && !survivor.Data.IsFlashlightDisabled))
                            {
                                includesFlashlight = true;
                            }
                        }
                        if (__instance.Controller.Data.TeleportCooldown.IsMaxedOut && includesFlashlight)
                        {
                            __instance.Controller.Data.Teleport();
                            __instance.Controller.Data.TeleportCooldown.Reset();
                        }
                    }
                    else
                    {
                        __instance.Controller.GetNearestCatchableSurvivor(true, out _);
                        if (!__instance.Controller.Data.IsCatchingOrTeleporting)
                        {
                            SurvivorController currentSurvivor = null;
                            // In the powerup hunt, the bot first waits for its current path to
                            // end. If the state is still unchanged, it walks to the nearest
                            // compass item and waits again, then returns to NONE unless
                            // Prioritize has switched it to pursuit. Each wait also
                            // stops on catching, teleporting or losing endurance.
                            if (state(__instance) == MonsterBotEntityMovement.MonsterStates.HUNTING_POWERUP)
                            {
                                while (state(__instance) == MonsterBotEntityMovement.MonsterStates.HUNTING_POWERUP && currentPath(__instance) != null && !__instance.Controller.Data.IsCatchingOrTeleporting && !__instance.Controller.Data.IsLosingEndurance)
                                {
                                    yield return null;
                                }

                                if (state(__instance) == MonsterBotEntityMovement.MonsterStates.HUNTING_POWERUP)
                                {
                                    UnityEngine.Vector3 nearestPowerup = StageScript.Instance.GetNearestCompassItem(__instance.Controller.transform.position).transform.position;
                                    Pathfind(__instance, Pathfinding.ABPath.Construct(__instance.Controller.transform.position, nearestPowerup), nearestPowerup);
                                    while (state(__instance) == MonsterBotEntityMovement.MonsterStates.HUNTING_POWERUP && currentPath(__instance) != null && !__instance.Controller.Data.IsCatchingOrTeleporting && !__instance.Controller.Data.IsLosingEndurance)
                                    {
                                        yield return null;
                                    }
                                }
                                if (state(__instance) == MonsterBotEntityMovement.MonsterStates.HUNTING_POWERUP)
                                {
                                    state(__instance) = MonsterBotEntityMovement.MonsterStates.NONE;
                                }
                            }
                            // Pursuit repaths toward the target when the path has ended, when
                            // Prioritize has changed the target, or when the last path is older
                            // than 0.75 seconds. The loop ends only when the state changes, which
                            // Prioritize does while the monster is catching or teleporting.
                            if (state(__instance) == MonsterBotEntityMovement.MonsterStates.PATHING_TO_SURVIVOR)
                            {
                                while (state(__instance) == MonsterBotEntityMovement.MonsterStates.PATHING_TO_SURVIVOR && !__instance.Controller.Data.IsCatchingOrTeleporting)
                                {
                                    yield return null;
                                    if (targetSurvivor(__instance) != null && (currentPath(__instance) == null || targetSurvivor(__instance) != currentSurvivor || UnityEngine.Time.time - lastPathUpdate(__instance) > 0.75f))
                                    {
                                        currentSurvivor = targetSurvivor(__instance);
                                        Pathfind(__instance, Pathfinding.ABPath.Construct(__instance.Controller.transform.position, targetSurvivor(__instance).transform.position), targetSurvivor(__instance).transform.position);
                                    }
                                }
                            }
                            // Idle behaviour, checked in this order each frame: teleport when the
                            // cooldown is full and the nearest catchable survivor is over 50 units
                            // away, otherwise use the compass when its cooldown is full, otherwise
                            // wander to a random goal.
                            while (state(__instance) == MonsterBotEntityMovement.MonsterStates.NONE && !__instance.Controller.Data.IsCatchingOrTeleporting)
                            {
                                yield return null;
                                UnityEngine.Vector3? targetDestination = null;
                                if (TeleportIsDue(__instance))
                                {
                                    __instance.Controller.Data.Teleport();
                                    __instance.Controller.Data.TeleportCooldown.Reset();
                                    // break leaves the NONE loop so that the next outer pass
                                    // re-evaluates the state after the teleport.
                                    break;
                                }
                                else
                                {
                                    if (__instance.Controller.Data.CompassCooldown.IsMaxedOut)
                                    {
                                        // The compass branch paths toward the nearest catchable
                                        // survivor's current position, with no targetPosition, and
                                        // switches to HUNTING_POWERUP. On the next pass the
                                        // powerup branch therefore waits for this path first and
                                        // then heads for the nearest compass item.
                                        targetDestination = __instance.Controller.GetNearestCatchableSurvivor(true, out _).transform.position;
                                        __instance.Controller.Data.UsedCompass();
                                        OnUseCompass(__instance.Controller)?.Invoke();
                                        state(__instance) = MonsterBotEntityMovement.MonsterStates.HUNTING_POWERUP;
                                        Pathfind(__instance, Pathfinding.ABPath.Construct(__instance.Controller.transform.position, targetDestination.Value));
                                        break;
                                    }
                                    if (!targetDestination.HasValue)
                                    {
                                        // A new System.Random is created for each wander choice;
                                        // Next(Count) returns an index from 0 to Count minus one.
                                        System.Random random = new System.Random();
                                        targetDestination = StageScript.Instance.Goals[random.Next(StageScript.Instance.Goals.Count)].transform.position;
                                    }
                                    Pathfind(__instance, Pathfinding.ABPath.Construct(__instance.Controller.transform.position, targetDestination.Value));
                                    // Wandering yields until the path ends, the state changes, the
                                    // monster catches, teleports or loses endurance, the compass
                                    // cooldown fills or a teleport is due as above, so a ready
                                    // teleport or compass interrupts it.
                                    while (state(__instance) == MonsterBotEntityMovement.MonsterStates.NONE && currentPath(__instance) != null && !__instance.Controller.Data.IsCatchingOrTeleporting && !__instance.Controller.Data.IsLosingEndurance && !__instance.Controller.Data.CompassCooldown.IsMaxedOut && !TeleportIsDue(__instance))
                                    {
                                        yield return null;
                                    }
                                }
                            }
                            // Clearing currentSurvivor forces the next pursuit to repath at once.
                            currentSurvivor = null;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Puts the monster into using a power. Reflection sets the private powerBeingUsed field,
        /// and invisibility and any speed boost are ended. The power's own cooldown and the shared
        /// cooldown are reset, and the shared cooldown time is set from
        /// GameGlobals.SharedPowerCooldown for that power. UsedPower is called last.
        /// </summary>
        public static void StartUsePower(MonsterData monsterData, MonsterPowerIndices monsterPowerIndex)
        {
            monsterData.GetType().GetField("powerBeingUsed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(monsterData, monsterPowerIndex);
            monsterData.StopInvisible();

            monsterData.GetType().GetMethod("StopSpeedBoost", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(monsterData, new object[] { });
            // powerCooldowns is indexed by the power index's integer value. The as casts mean
            // LimitedFloat is a reference type, so Reset changes the stored objects and each
            // SetValue writes the same reference back.
            Milkstone.Utils.LimitedFloat[] powerCooldowns = monsterData.GetType().GetField("powerCooldowns", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(monsterData) as Milkstone.Utils.LimitedFloat[];
            powerCooldowns[(int)monsterPowerIndex].Reset();
            monsterData.GetType().GetField("powerCooldowns", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(monsterData, powerCooldowns);
            Milkstone.Utils.LimitedFloat sharedPowerCooldown = monsterData.GetType().GetField("sharedPowerCooldown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(monsterData) as Milkstone.Utils.LimitedFloat;
            sharedPowerCooldown.Reset();
            monsterData.GetType().GetField("sharedPowerCooldown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(monsterData, sharedPowerCooldown);
            monsterData.GetType().GetField("sharedPowerCooldownTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(monsterData, GameGlobals.SharedPowerCooldown(monsterData.GetPower(monsterPowerIndex)));
            monsterData.UsedPower(monsterPowerIndex);
        }
    }
}
