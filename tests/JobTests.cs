/*
 * One test per job of the plug-in, each through Plugin as the example host loads it, on a new stage.
 */
using System.Linq;
using BetterCreatureAI.Example;
using HarmonyLib;
using Milkstone.Utils;
using Pathfinding;
using UnityEngine;
using Xunit;
using States = MonsterBotEntityMovement.MonsterStates;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BetterCreatureAI.Tests
{
    /// <summary>
    /// The assembly attribute above turns off parallel runs between test classes, so these tests
    /// and RuleTests never run at once; they share static state such as
    /// Postfixes.MonsterData.lastUpdate and MilkNetworkManager.singleton.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Reads MonsterData's private powerCooldowns array by field name through Harmony's
        /// AccessTools; RuleTests reuses it, checking index 0 after skills run and index 1 after a
        /// slam.
        /// </summary>
        internal static readonly AccessTools.FieldRef<MonsterData, LimitedFloat[]> powerCooldowns = AccessTools.FieldRefAccess<MonsterData, LimitedFloat[]>("powerCooldowns");

        [Fact]
        public void AwakeInstallsAllPatches()
        {
            Stage.LoadPlugin();
            // Harmony.GetAllPatchedMethods counts patched methods from every Harmony instance in
            // the process, so the expected count holds only while nothing else patches methods.
            Assert.Equal(17, Harmony.GetAllPatchedMethods().Count());
        }

        [Fact]
        public void InstinctBuffIsKeptOnTheBot()
        {
            var stage = Stage.Build();
            // Two frames run before the check, so the buff must still hold after updates;
            // RuleTests checks that it stays at 1 for clients and human monsters.
            Frames.Run(2);
            Assert.Equal(100000f, stage.Monster.Data.Instinct.Value);
        }

        [Fact]
        public void SteeringFollowsTheWaypointsInOrder()
        {
            Stage.Build(bot: false);
            var mover = new GameObject("Mover").AddComponent<BotEntityMovement>();
            // The path goes straight into the mover's currentPath with both waypoints at z = 5;
            // after 25 frames z has grown but x is still near 0, so the mover is still heading for
            // (0,0,5) and has not turned toward (10,0,5).
            Creature.currentPath(mover) = new ABPath { vectorPath = { new Vector3(0, 0, 5), new Vector3(10, 0, 5) } };
            Frames.Run(25);
            Assert.True(mover.transform.position.z > 0.5f);
            Assert.True(System.Math.Abs(mover.transform.position.x) < 0.01f);
        }

        [Fact]
        public void IntroIsSkipped()
        {
            var stage = Stage.Build();
            // No frames are run, so both conditions must already hold when Stage.Build returns.
            Assert.True(stage.Script.IsPlayState);
            Assert.False(stage.Intro.enabled);
        }

        [Fact]
        public void DecisionLoopPursuesTheTarget()
        {
            var stage = Stage.Build();
            Frames.Run(60);
            // After 60 frames the target must equal survivor 0's position exactly, and the monster
            // must have moved more than 1 unit along x.
            Assert.Equal(stage.Survivors[0].transform.position, Creature.targetPosition(stage.Bot!));
            Assert.True(stage.Monster.transform.position.x > 1f);
        }

        [Fact]
        public void PrioritizeTargetsTheNearestSurvivor()
        {
            var stage = Stage.Build();
            Frames.Run(10);
            Assert.Equal(States.PATHING_TO_SURVIVOR, Creature.state(stage.Bot!));
            Assert.Same(stage.Survivors[0], Creature.targetSurvivor(stage.Bot!));
        }

        [Fact]
        public void SkillsUseTheLightBulb()
        {
            var stage = Stage.Build();
            Frames.Run(100);
            // Passes only if the first power cooldown has dropped below 1 within 100 frames.
            Assert.True(powerCooldowns(stage.Monster.Data)[0].Value < 1f);
        }

        [Fact]
        public void NoiseSendsAnIdleBotToTheSource()
        {
            var stage = Stage.Build();
            var far = stage.Survivors[2];
            // Raise calls the bot's OnNoiseDetected with the far survivor's position, 1f and that
            // survivor; a null LastDefaultReaction afterwards means the default reaction did not
            // run.
            Stage.Raise(stage.Bot!, "OnNoiseDetected", far.transform.position, 1f, far);
            Assert.Equal(States.PATHING_TO_SURVIVOR, Creature.state(stage.Bot!));
            Assert.Equal(far.transform.position, Creature.targetPosition(stage.Bot!));
            Assert.Null(stage.Bot!.LastDefaultReaction);
        }

        [Fact]
        public void TotemAlertSendsAnIdleBotToTheTotem()
        {
            var stage = Stage.Build();
            Stage.Raise(stage.Bot!, "OnTotemDetectedSurvivors", stage.Totem);
            Assert.Equal(States.PATHING_TO_SURVIVOR, Creature.state(stage.Bot!));
            Assert.Equal(stage.Totem.transform.position, Creature.targetPosition(stage.Bot!));
        }

        [Fact]
        public void DefaultHandlersAreCancelled()
        {
            var stage = Stage.Build();
            var data = stage.Monster.Data;
            // Nine handlers are raised on the bot, its MonsterData and the monster, and a single
            // null check at the end passes only if none of them reached the default reaction.
            Stage.Raise(stage.Bot!, "OnStartTeleport", MonsterData.TeleportReason.COOLDOWN);
            Stage.Raise(data, "OnCatchSurvivor", stage.Survivors[0]);
            Stage.Raise(data, "OnFlashed");
            Stage.Raise(data, "OnIdle");
            Stage.Raise(data, "OnKillSurvivor", stage.Survivors[0]);
            Stage.Raise(data, "OnReleaseSurvivor", stage.Survivors[0]);
            Stage.Raise(data, "OnStartPlaceTotem");
            Stage.Raise(data, "OnStartUsePower", MonsterPowerIndices.POWER1);
            Stage.Raise(stage.Monster, "OnUseRadar");
            Assert.Null(stage.Bot!.LastDefaultReaction);
        }

        [Fact]
        public void TotemIsHeldBackWhileHuntingNearASurvivor()
        {
            var stage = Stage.Build();
            // The state is set directly and no frame runs; with the stage's survivors in place,
            // PlaceTotem must leave TotemsPlaced at 0, while RuleTests moves them 100 units away
            // to get 1.
            Creature.state(stage.Bot!) = States.HUNTING_POWERUP;
            stage.Monster.Data.PlaceTotem();
            Assert.Equal(0, stage.Monster.Data.TotemsPlaced);
        }

        [Fact]
        public void UpdateSkillsGrowsTheBotTeleportCooldown()
        {
            var stage = Stage.Build();
            Frames.Run();
            // One frame's growth must equal deltaTime / (75 × MonsterSkillCooldownFactor(3)) to 5
            // decimal places; RuleTests expects deltaTime / 90 for a human monster.
            Assert.Equal(Time.deltaTime / (75 * GameGlobals.MonsterSkillCooldownFactor(3)), stage.Monster.Data.TeleportCooldown.Value, 5);
        }

        [Fact]
        public void UpdatePostfixThrottles()
        {
            Stage.Build();
            // Starting lastUpdate at 0.49 and running one frame, the value must read 0, so it is
            // cleared rather than left to accumulate.
            Postfixes.MonsterData.lastUpdate = 0.49f;
            Frames.Run();
            Assert.Equal(0f, Postfixes.MonsterData.lastUpdate);
        }

        [Fact]
        public void CatchIsEstimatedFromTheGap()
        {
            var stage = Stage.Build();
            // With default speeds a gap of 10 is catchable and 1000 is not; raising survivor 0's
            // Speed to 3 makes the same gap of 10 fail, so the estimate depends on the survivor's
            // speed as well as the gap.
            Assert.True(Creature.Catch(stage.Bot!, stage.Survivors[0], 10f));
            Assert.False(Creature.Catch(stage.Bot!, stage.Survivors[0], 1000f));
            stage.Survivors[0].Data.Speed = 3f;
            Assert.False(Creature.Catch(stage.Bot!, stage.Survivors[0], 10f));
        }
    }
}
