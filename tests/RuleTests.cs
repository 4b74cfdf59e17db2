/*
 * The rules and branches the jobs rest on, grouped by the part of the plug-in that holds them.
 */
using BetterCreatureAI.Example;
using UnityEngine;
using Xunit;
using States = MonsterBotEntityMovement.MonsterStates;

namespace BetterCreatureAI.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// A new MilkNetworkManager assigned as singleton puts later frames and calls into client
        /// mode; it is always called after Stage.Build, so it acts on the stage just built.
        /// </summary>
        private static void JoinAsClient() => MilkNetworkManager.singleton = new GameObject("Network").AddComponent<MilkNetworkManager>();

        /// <summary>
        /// Shifts every survivor by the same offset, keeping their spacing, so all of them move
        /// relative to the monster at once.
        /// </summary>
        private static void MoveSurvivors(Stage stage, Vector3 offset) => stage.Survivors.ForEach(s => s.transform.position += offset);

        [Fact]
        public void InstinctBuffIsLeftOffOnClientsAndHumanMonsters()
        {
            // The bot stage joins as a client before any frame runs, so the buff is never applied
            // and Instinct stays at 1.
            var client = Stage.Build();
            JoinAsClient();
            Frames.Run();
            Assert.Equal(1f, client.Monster.Data.Instinct.Value);
            // A second Build makes a fresh stage with a human monster, which must also keep
            // Instinct at 1.
            var human = Stage.Build(bot: false);
            Frames.Run();
            Assert.Equal(1f, human.Monster.Data.Instinct.Value);
        }

        [Fact]
        public void SteeringHeadsForTheTargetPositionOnlyInPlayState()
        {
            Stage.Build(bot: false);
            var mover = new GameObject("Mover").AddComponent<BotEntityMovement>();
            // With no path and only a target position at z = 3, the mover must reach z = 3 after
            // 100 frames, compared with precision 0, so z only has to round to 3.
            Creature.targetPosition(mover) = new Vector3(0, 0, 3);
            Frames.Run(100);
            Assert.Equal(3f, mover.transform.position.z, 0);
            var stage = Stage.Build(bot: false);
            // IsPlayState is set to false through AccessTools reflection on the new stage's
            // script.
            HarmonyLib.AccessTools.Property(typeof(StageScript), nameof(StageScript.IsPlayState)).SetValue(stage.Script, false);
            var still = new GameObject("Mover").AddComponent<BotEntityMovement>();
            Creature.targetPosition(still) = new Vector3(0, 0, 3);
            Frames.Run(10);
            // Outside play state the second mover must not move at all in 10 frames.
            Assert.Equal(new Vector3(), still.transform.position);
        }

        [Fact]
        public void PrioritizeSkipsGhostsAndDeadAndDropsTheTargetWhileCatching()
        {
            var stage = Stage.Build();
            // Survivor 0 is a ghost and survivor 1 is dead, so survivor 2 is the only valid
            // target.
            stage.Survivors[0].Data.IsGhost = true;
            stage.Survivors[1].Data.IsAlive = false;
            Frames.Run(10);
            Assert.Same(stage.Survivors[2], Creature.targetSurvivor(stage.Bot!));
            // Once PlayerGrabbed reports GRABBED, 20 frames are enough for the bot to drop its
            // target and return to NONE.
            stage.Monster.Data.PlayerGrabbed((int)PlayerGrabScript.PlayerGra.GRABBED);
            Frames.Run(20);
            Assert.Null(Creature.targetSurvivor(stage.Bot!));
            Assert.Equal(States.NONE, Creature.state(stage.Bot!));
        }

        [Fact]
        public void IdleBotTeleportsWhenSurvivorsAreFarElseUsesTheCompass()
        {
            var far = Stage.Build();
            // All survivors are pushed 100 units along x and the teleport cooldown is set ready,
            // so within 2 frames the monster must be TELEPORTING.
            MoveSurvivors(far, new Vector3(100, 0, 0));
            far.Monster.Data.TeleportCooldown.Value = 1f;
            Frames.Run(2);
            Assert.Equal(MonsterData.MonsterStates.TELEPORTING, far.Monster.Data.State);
            // The near stage leaves survivors in place and readies only the compass; the bot must
            // switch to HUNTING_POWERUP and spend the compass, leaving its cooldown at 0.
            var near = Stage.Build();
            near.Monster.Data.CompassCooldown.Value = 1f;
            Frames.Run(2);
            Assert.Equal(States.HUNTING_POWERUP, Creature.state(near.Bot!));
            Assert.Equal(0f, near.Monster.Data.CompassCooldown.Value);
            var hidden = Stage.Build();
            // Stealth of 1e6 on every survivor makes them effectively hidden; the path assigned
            // after 2 frames must be the same object 10 frames later, so the wander path is not
            // reassigned while hidden.
            hidden.Survivors.ForEach(s => s.Data.Stealth = 1e6f);
            hidden.Monster.Data.TeleportCooldown.Value = 1f;
            Frames.Run(2);
            var wander = Creature.lastAssignedPath(hidden.Bot!);
            Frames.Run(10);
            Assert.Same(wander, Creature.lastAssignedPath(hidden.Bot!));
        }

        [Fact]
        public void LurkingBotTeleportsOnlyNearALitSurvivor()
        {
            var stage = Stage.Build();
            // Lurking with teleport ready, the start positions keep the monster lurking; moving
            // survivor 0 to (5,0,0) makes it teleport within 2 frames.
            stage.Monster.Data.State = MonsterData.MonsterStates.LURKING;
            stage.Monster.Data.TeleportCooldown.Value = 1f;
            Frames.Run(2);
            Assert.Equal(MonsterData.MonsterStates.LURKING, stage.Monster.Data.State);
            stage.Survivors[0].transform.position = new Vector3(5, 0, 0);
            Frames.Run(2);
            Assert.Equal(MonsterData.MonsterStates.TELEPORTING, stage.Monster.Data.State);
        }

        [Fact]
        public void TimeoutIsUsedNearAGoalUnlessLosingEndurance()
        {
            // TIMEOUT is passed first, so powerCooldowns index 0 is its cooldown; the monster sits
            // at x = 35 and survivors are shifted 25 along x.
            var tired = Stage.Build(true, MonsterPowers.TIMEOUT, MonsterPowers.CUCKOO, MonsterPowers.HAUNT, MonsterPowers.JINN);
            tired.Monster.transform.position = new Vector3(35, 0, 0);
            MoveSurvivors(tired, new Vector3(25, 0, 0));
            // While losing endurance the cooldown must stay at 1 for 100 frames; once that flag is
            // cleared it must drop below 1 within 30 frames.
            tired.Monster.Data.IsLosingEndurance = true;
            Frames.Run(100);
            Assert.Equal(1f, JobTests.powerCooldowns(tired.Monster.Data)[0].Value);
            tired.Monster.Data.IsLosingEndurance = false;
            Frames.Run(30);
            Assert.True(JobTests.powerCooldowns(tired.Monster.Data)[0].Value < 1f);
        }

        [Fact]
        public void NoiseLeavesABusyBotAloneAndASlamTriggersThePower2()
        {
            var stage = Stage.Build();
            var far = stage.Survivors[2];
            // In HUNTING_POWERUP the noise changes neither the state nor the target position,
            // which stays null.
            Creature.state(stage.Bot!) = States.HUNTING_POWERUP;
            Stage.Raise(stage.Bot!, "OnNoiseDetected", far.transform.position, 1f, far);
            Assert.Equal(States.HUNTING_POWERUP, Creature.state(stage.Bot!));
            Assert.Null(Creature.targetPosition(stage.Bot!));
            // Adding FixedSlamEffectScript to survivor 0 makes the same noise start a power: the
            // state becomes USING_POWER and cooldown index 1 drops to 0.
            stage.Survivors[0].gameObject.AddComponent<FixedSlamEffectScript>();
            Stage.Raise(stage.Bot!, "OnNoiseDetected", far.transform.position, 1f, far);
            Assert.Equal(MonsterData.MonsterStates.USING_POWER, stage.Monster.Data.State);
            Assert.Equal(0f, JobTests.powerCooldowns(stage.Monster.Data)[1].Value);
        }

        [Fact]
        public void TotemIsPlacedFarFromSurvivorsAndAlwaysForHumansAndClients()
        {
            var far = Stage.Build();
            // With survivors moved 100 units along z, a hunting bot places its totem.
            Creature.state(far.Bot!) = States.HUNTING_POWERUP;
            MoveSurvivors(far, new Vector3(0, 0, 100));
            far.Monster.Data.PlaceTotem();
            Assert.Equal(1, far.Monster.Data.TotemsPlaced);
            // A human monster places its totem without any state being set.
            var human = Stage.Build(bot: false);
            human.Monster.Data.PlaceTotem();
            Assert.Equal(1, human.Monster.Data.TotemsPlaced);
            var client = Stage.Build();
            // As a client, the same hunting state that holds back a bot's totem still lets it be
            // placed.
            JoinAsClient();
            Creature.state(client.Bot!) = States.HUNTING_POWERUP;
            client.Monster.Data.PlaceTotem();
            Assert.Equal(1, client.Monster.Data.TotemsPlaced);
        }

        [Fact]
        public void HumanCooldownsRunTheGameAndClassicBuffsAreRefreshed()
        {
            var human = Stage.Build(bot: false);
            Frames.Run();
            // For a human monster the teleport cooldown grows by deltaTime / 90 per frame, against
            // the bot rate in JobTests.
            Assert.Equal(Time.deltaTime / 90f, human.Monster.Data.TeleportCooldown.Value, 5);
            var classic = Stage.Build();
            // In CLASSIC mode one frame must set Horror to 1.1, checked to 4 decimal places.
            classic.Script.GameMode = GameModes.CLASSIC;
            Frames.Run();
            Assert.Equal(1.1f, classic.Monster.Data.Horror.Value, 4);
        }
    }
}
