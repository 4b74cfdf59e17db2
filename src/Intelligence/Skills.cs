/*
 * Runs a looping coroutine that decides which of the monster's powers to start while a stage
 * exists. Each pass reads the distance to the nearest catchable survivor, picks a target through
 * Creature.targetSurvivor, and waits for Creature.Distance to report a path distance to that
 * target. It then checks each power in turn. A power starts only when CanUsePower allows it and
 * the time since Creature.stateStartTime exceeds that power's use duration divided by cast speed.
 * Distance bands, the target's flashlight reach, endurance and nearness to the closest goal then
 * narrow the choice. The checks do not exclude one another, and passes are spaced by half a
 * second.
 */
namespace BetterCreatureAI.Intelligence;

using UnityEngine;

public static class Skills
{
    /// <summary>
    /// The movement component is used only to choose the target and to host the distance coroutine. The monster
    /// itself is always read from StageScript.Instance.
    /// </summary>
    public static System.Collections.IEnumerator Initialize(MonsterBotEntityMovement movement)
    {
        // The loop, and with it the coroutine, ends once StageScript.Instance becomes null. This
        // is checked only at the top of each pass.
        while (StageScript.Instance != null)
        {
            // Only the out distance is kept. It measures to the nearest catchable survivor, who
            // need not be the target picked below.
            StageScript.Instance.Monster.GetNearestCatchableSurvivor(true, out float distance);
            MonsterController monster = StageScript.Instance.Monster;
            SurvivorController target = Creature.targetSurvivor(movement);

            // The light bulb needs no target, so it is considered even when no survivor is chosen.
            // Example of the time gate: a use duration of 3 s at cast speed 1.5 needs more than 2
            // s since the state started.
            if (monster!.Data.CanUsePower(MonsterPowers.CANDLE_LIGHTBULB, out MonsterPowerIndices lightBulb) && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.CANDLE_LIGHTBULB) / monster!.Data.CastSpeed)
            {
                Creature.StartUsePower(monster!.Data, lightBulb);
            }

            // With no target, every target-based power is skipped for this pass and only the
            // endurance or goal checks below run.
            if (target != null)
            {
                // Stays 0 if the callback never fires. That passes every reach test below but none
                // of the bands with a lower bound.
                float flowDistance = 0;
                // Visibility is sampled before the distance wait, so it reflects the moment before
                // the path query rather than after it.
                float visibility = target!.Data.CurrentMonsterVisibility;
                // Waits for the distance coroutine to finish and hand back its result, so a pass
                // takes this wait plus the half second at the end.
                yield return movement.StartCoroutine(Creature.Distance(monster!.transform.position, target!.transform.position, (float calculatedDistance) => flowDistance = calculatedDistance));

                // Fires only in the open band above 30 and below 50 units.
                if (monster!.Data.CanUsePower(MonsterPowers.CUCKOO, out MonsterPowerIndices cuckoo) && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.CUCKOO) / monster!.Data.CastSpeed && flowDistance > 30 && flowDistance < 50)
                {
                    Creature.StartUsePower(monster!.Data, cuckoo);
                }

                if (monster!.Data.CanUsePower(MonsterPowers.LIGHT_GRENADE, out MonsterPowerIndices lightGrenade) && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.LIGHT_GRENADE) / monster!.Data.CastSpeed)
                {

                    // Reach is ten times the flashlight range, scaled from 0.7 at an empty battery
                    // to 1 at a full one, plus one. Example: range 2 at half battery gives 2 ×
                    // 0.85 = 1.7, so reach is 18. It qualifies if the target is within 18 along
                    // the path, or if the nearest survivor is within 18 while the target's
                    // CurrentMonsterVisibility is above 0.
                    if (flowDistance <= 10f * ((float)target!.Data.FlashlightRange * Mathf.Lerp(0.7f, 1f, target!.Data.BatteryLife.Progress)) + 1 ||
                        (distance <= 10f * ((float)target!.Data.FlashlightRange * Mathf.Lerp(0.7f, 1f, target!.Data.BatteryLife.Progress)) + 1 && visibility > 0))
                    {
                        Creature.StartUsePower(monster!.Data, lightGrenade);
                    }
                }

                if (monster!.Data.CanUsePower(MonsterPowers.LIGHT_BOMB, out MonsterPowerIndices lightBomb) && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.LIGHT_BOMB) / monster!.Data.CastSpeed)
                {

                    // Same reach test as the light grenade.
                    if (flowDistance <= 10f * ((float)target!.Data.FlashlightRange * Mathf.Lerp(0.7f, 1f, target!.Data.BatteryLife.Progress)) + 1 ||
                        (distance <= 10f * ((float)target!.Data.FlashlightRange * Mathf.Lerp(0.7f, 1f, target!.Data.BatteryLife.Progress)) + 1 && visibility > 0))
                    {
                        Creature.StartUsePower(monster!.Data, lightBomb);
                    }
                }

                // This band includes both ends, from 20 to 30 units.
                if (monster!.Data.CanUsePower(MonsterPowers.CANDLE_LIGHTBULB_GROW, out MonsterPowerIndices lightBulbGrow) && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.CANDLE_LIGHTBULB_GROW) / monster!.Data.CastSpeed && flowDistance >= 20 && flowDistance <= 30)
                {
                    Creature.StartUsePower(monster!.Data, lightBulbGrow);

                }
                if (monster!.Data.CanUsePower(MonsterPowers.BLACKOUT, out MonsterPowerIndices blackout) && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.BLACKOUT) / monster!.Data.CastSpeed)
                {
                    if (flowDistance <= 10f * ((float)target!.Data.FlashlightRange * Mathf.Lerp(0.7f, 1f, target!.Data.BatteryLife.Progress)) + 1 ||
                        (distance <= 10f * ((float)target!.Data.FlashlightRange * Mathf.Lerp(0.7f, 1f, target!.Data.BatteryLife.Progress)) + 1 && visibility > 0))
                    {
                        Creature.StartUsePower(monster!.Data, blackout);
                    }
                }
                // Also held back while the monster is invulnerable.
                if (monster!.Data.CanUsePower(MonsterPowers.JACKS_MINIONS, out MonsterPowerIndices minions) && !monster!.Data.IsInvulnerable && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.JACKS_MINIONS) / monster!.Data.CastSpeed)
                {
                    if (flowDistance <= 10f * ((float)target!.Data.FlashlightRange * Mathf.Lerp(0.7f, 1f, target!.Data.BatteryLife.Progress)) + 1 ||
                        (distance <= 10f * ((float)target!.Data.FlashlightRange * Mathf.Lerp(0.7f, 1f, target!.Data.BatteryLife.Progress)) + 1 && visibility > 0))
                    {
                        Creature.StartUsePower(monster!.Data, minions);
                    }
                }


                if (monster!.Data.CanUsePower(MonsterPowers.MULTIPLIER, out MonsterPowerIndices multiplier) && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.MULTIPLIER) / monster!.Data.CastSpeed)
                {
                    if (flowDistance <= 10f * ((float)target!.Data.FlashlightRange * Mathf.Lerp(0.7f, 1f, target!.Data.BatteryLife.Progress)) + 1 ||
                        (distance <= 10f * ((float)target!.Data.FlashlightRange * Mathf.Lerp(0.7f, 1f, target!.Data.BatteryLife.Progress)) + 1 && visibility > 0))
                    {
                        Creature.StartUsePower(monster!.Data, multiplier);
                    }
                }


                if (monster!.Data.CanUsePower(MonsterPowers.JACKS_SWAP, out MonsterPowerIndices swap) && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.JACKS_SWAP) / monster!.Data.CastSpeed)
                {
                    if (flowDistance <= 10f * ((float)target!.Data.FlashlightRange * Mathf.Lerp(0.7f, 1f, target!.Data.BatteryLife.Progress)) + 1 ||
                        (distance <= 10f * ((float)target!.Data.FlashlightRange * Mathf.Lerp(0.7f, 1f, target!.Data.BatteryLife.Progress)) + 1 && visibility > 0))
                    {
                        Creature.StartUsePower(monster!.Data, swap);
                    }
                }
                if (monster!.Data.CanUsePower(MonsterPowers.SHADOW_TELEPORT, out MonsterPowerIndices shadowTeleport) && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.SHADOW_TELEPORT) / monster!.Data.CastSpeed)
                {
                    if (flowDistance <= 10f * ((float)target!.Data.FlashlightRange * Mathf.Lerp(0.7f, 1f, target!.Data.BatteryLife.Progress)) + 1 ||
                        (distance <= 10f * ((float)target!.Data.FlashlightRange * Mathf.Lerp(0.7f, 1f, target!.Data.BatteryLife.Progress)) + 1 && visibility > 0))
                    {
                        Creature.StartUsePower(monster!.Data, shadowTeleport);
                    }
                }
                // The band is above 15 and up to 20 units, so a flow distance of exactly 15 does
                // not qualify.
                if (monster!.Data.CanUsePower(MonsterPowers.FLICKER, out MonsterPowerIndices flicker) && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.FLICKER) / monster!.Data.CastSpeed && flowDistance <= 20 && flowDistance > 15)
                {
                    Creature.StartUsePower(monster!.Data, flicker);
                }
            }

            // Losing endurance rules out every goal-based check below for this pass, and not
            // losing it rules out the two escape powers.
            if (StageScript.Instance.Monster!.Data.IsLosingEndurance)
            {
                // Both escape powers need endurance at or below a tenth of its maximum: 8 of 100
                // passes, 11 of 100 does not.
                if (monster!.Data.CanUsePower(MonsterPowers.PAPER_STORM, out MonsterPowerIndices paperStorm) && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.PAPER_STORM) / monster!.Data.CastSpeed && (monster!.Data.Endurance.Value / monster!.Data.Endurance.MaxValue) <= 0.1f)
                {
                    Creature.StartUsePower(monster!.Data, paperStorm);
                }
                if (monster!.Data.CanUsePower(MonsterPowers.SPEED, out MonsterPowerIndices speed) && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.SPEED) / monster!.Data.CastSpeed && (monster!.Data.Endurance.Value / monster!.Data.Endurance.MaxValue) <= 0.1f)
                {
                    Creature.StartUsePower(monster!.Data, speed);
                }
            }
            else
            {
                // The nearest goal is measured in a straight line from the monster, not along a
                // path.
                if (monster!.Data.CanUsePower(MonsterPowers.TIMEOUT, out MonsterPowerIndices timeout) && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.TIMEOUT) / monster!.Data.CastSpeed && Vector3.Distance(monster!.transform.position, StageScript.Instance.GetNearestGoal(monster!.transform.position).transform.position) <= 15f)
                {
                    Creature.StartUsePower(monster!.Data, timeout); // This is the main reason for create this class.
                }
                // These goal-side powers need the monster within 15 units of a goal while the
                // nearest survivor is more than 20 units away.
                if (monster!.Data.CanUsePower(MonsterPowers.MASS_TIMEOUT, out MonsterPowerIndices massTimeout) && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.MASS_TIMEOUT) / monster!.Data.CastSpeed && Vector3.Distance(monster!.transform.position, StageScript.Instance.GetNearestGoal(monster!.transform.position).transform.position) <= 15 && distance > 20)
                {
                    Creature.StartUsePower(monster!.Data, massTimeout);
                }
                if (monster!.Data.CanUsePower(MonsterPowers.FORCED_IDLE, out MonsterPowerIndices forcedIdle) && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.FORCED_IDLE) / monster!.Data.CastSpeed && Vector3.Distance(monster!.transform.position, StageScript.Instance.GetNearestGoal(monster!.transform.position).transform.position) <= 15 && distance > 20)
                {
                    Creature.StartUsePower(monster!.Data, forcedIdle);
                }
                if (monster!.Data.CanUsePower(MonsterPowers.FORCED_SPRINT, out MonsterPowerIndices forcedSprint) && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.FORCED_SPRINT) / monster!.Data.CastSpeed && Vector3.Distance(monster!.transform.position, StageScript.Instance.GetNearestGoal(monster!.transform.position).transform.position) <= 15 && distance > 20)
                {
                    Creature.StartUsePower(monster!.Data, forcedSprint);
                }
                // This power and the haunt, jinn and house powers below wait until the nearest
                // survivor is more than 50 units away.
                if (monster!.Data.CanUsePower(MonsterPowers.TIMEOUT_TURN_ON, out MonsterPowerIndices timeoutTurnOn) && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.TIMEOUT_TURN_ON) / monster!.Data.CastSpeed && distance > 50)
                {
                    Creature.StartUsePower(monster!.Data, timeoutTurnOn);
                }
                // Needs both the nearest survivor and the nearest goal more than 30 units from the
                // monster.
                if (monster!.Data.CanUsePower(MonsterPowers.GENERATOR_BREAKER, out MonsterPowerIndices breaker) && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.GENERATOR_BREAKER) / monster!.Data.CastSpeed && distance > 30 && Vector3.Distance(monster!.transform.position, StageScript.Instance.GetNearestGoal(monster!.transform.position).transform.position) > 30)
                {
                    Creature.StartUsePower(monster!.Data, breaker);
                }
                if (monster!.Data.CanUsePower(MonsterPowers.HAUNT, out MonsterPowerIndices haunt) && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.HAUNT) / monster!.Data.CastSpeed && distance > 50)
                {
                    Creature.StartUsePower(monster!.Data, haunt);
                }
                if (monster!.Data.CanUsePower(MonsterPowers.JINN, out MonsterPowerIndices jinn) && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.JINN) / monster!.Data.CastSpeed && distance > 50)
                {
                    Creature.StartUsePower(monster!.Data, jinn);
                }
                if (monster!.Data.CanUsePower(MonsterPowers.BRING_THE_HOUSE_DOWN, out MonsterPowerIndices house) && (Time.time - Creature.stateStartTime(monster!.Data)) > GameGlobals.MonsterUsePowerDuration(MonsterPowers.BRING_THE_HOUSE_DOWN) / monster!.Data.CastSpeed && distance > 50)
                {
                    Creature.StartUsePower(monster!.Data, house);
                }
            }
            // Half-second pause between passes, added to the distance wait when a target exists.
            yield return new WaitForSeconds(0.5f);

        }

        yield break;
    }
}
