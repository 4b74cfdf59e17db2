/*
 * Loads as a BepInEx plugin that, at startup, redirects the game's monster bot, intro and monster
 * data methods to the hooks in the Prefixes and Postfixes classes. Every frame, it also keeps a
 * large Instinct multiplier buff on the stage's monster while that monster is a bot and this game
 * is the host or has no network manager. The static Instance gives the coroutines in Creature a
 * MonoBehaviour to run nested coroutines on, so Awake must run before any patched bot logic does.
 */
using BepInEx;
using HarmonyLib;
using BepInEx.Logging;
using System.Reflection;

namespace BetterCreatureAI
{
    [BepInPlugin("com.dalrobex.bettercreatureai", "Better Creature AI", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        private HighlighterHelper[] Highlighters = new HighlighterHelper[4];
        private Harmony? HarmonyInstance;
        private HighlighterHelper? Highlighter;
        /// <summary>
        /// Set in Awake; Creature.Prioritize calls StartCoroutine on it, so it is null until the
        /// plugin has woken.
        /// </summary>
        public static Plugin? Instance;
        public ManualLogSource LoggerInstance;
        /// <summary>
        /// A multiplier buff of 100000 that Update puts on the monster's Instinct. Prioritize
        /// divides survivor distance by Instinct, so raising it lets survivors pass that range test
        /// from much farther away.
        /// </summary>
        public Milkstone.Logic.Buffs.BuffFloat Instinct = new(Milkstone.Logic.Buffs.BuffTypes.MULTIPLIER, 100000f);
        public Milkstone.Logic.Buffs.BuffFloat Resistance = new(Milkstone.Logic.Buffs.BuffTypes.MULTIPLIER, 100000f);
        /// <summary>
        /// Runs every frame. Each early return leaves the buff alone when there is no stage, when
        /// the monster is player-controlled, or when a network session exists and this peer is not
        /// the host.
        /// </summary>
        private void Update()
        {
            if(StageScript.Instance == null) return;
            if(!StageScript.Instance.Monster.IsBot) return;
            if(MilkNetworkManager.singleton != null && !MilkNetworkManager.singleton.IsHost) return;
            // The HasBuff check adds this buff instance only while it is missing, so it is not
            // stacked again on every frame.
            if(!StageScript.Instance.Monster.Data.Instinct.HasBuff(Instinct))
                StageScript.Instance.Monster.Data.Instinct.AddBuff(Instinct);
        }
        private void Awake()
        {
            // The Harmony ID is the plugin GUID taken from the BepInPlugin metadata.
            HarmonyInstance = new Harmony(Info.Metadata.GUID);
            Instance = this;
            LoggerInstance = Logger;
            // Each Patch call looks up a non-public instance method by name with reflection and
            // installs a static prefix; a prefix that returns false makes Harmony skip the
            // original method.
            HarmonyInstance.Patch(typeof(BotEntityMovement).GetMethod("FixedUpdate", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyMethod(typeof(Prefixes.BotEntityMovement).GetMethod("FixedUpdate")));

            // IntroScript is resolved by name with AccessTools.TypeByName before its private Intro
            // method is looked up.
            HarmonyInstance.Patch(AccessTools.TypeByName("IntroScript").GetMethod("Intro", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyMethod(typeof(Prefixes.IntroScript).GetMethod("Intro")));

            HarmonyInstance.Patch(typeof(MonsterBotEntityMovement).GetMethod("MonsterPathLogic", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyMethod(typeof(Prefixes.MonsterBotEntityMovement).GetMethod("MonsterPathLogic")));

            HarmonyInstance.Patch(typeof(MonsterBotEntityMovement).GetMethod("BotEntityMovement_OnNoiseDetected", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyMethod(typeof(Prefixes.MonsterBotEntityMovement).GetMethod("BotEntityMovement_OnNoiseDetected")));

            // These handlers all get the shared "_" prefix, which returns false. The bot's default
            // reactions to teleport start, catching, flashes, idling, kills, releases, totem
            // placement, power use and radar therefore never run.
            HarmonyInstance.Patch(typeof(MonsterBotEntityMovement).GetMethod("BotEntityMovement_OnStartTeleport", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyMethod(typeof(Prefixes.MonsterBotEntityMovement).GetMethod("_")));

            HarmonyInstance.Patch(typeof(MonsterBotEntityMovement).GetMethod("BotEntityMovement_OnTotemDetectedSurvivors", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyMethod(typeof(Prefixes.MonsterBotEntityMovement).GetMethod("BotEntityMovement_OnTotemDetectedSurvivors")));

            HarmonyInstance.Patch(typeof(MonsterBotEntityMovement).GetMethod("Data_OnCatchSurvivor", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyMethod(typeof(Prefixes.MonsterBotEntityMovement).GetMethod("_")));

            HarmonyInstance.Patch(typeof(MonsterBotEntityMovement).GetMethod("Data_OnFlashed", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyMethod(typeof(Prefixes.MonsterBotEntityMovement).GetMethod("_")));

            HarmonyInstance.Patch(typeof(MonsterBotEntityMovement).GetMethod("Data_OnIdle", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyMethod(typeof(Prefixes.MonsterBotEntityMovement).GetMethod("_")));

            HarmonyInstance.Patch(typeof(MonsterBotEntityMovement).GetMethod("Data_OnKillSurvivor", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyMethod(typeof(Prefixes.MonsterBotEntityMovement).GetMethod("_")));

            HarmonyInstance.Patch(typeof(MonsterBotEntityMovement).GetMethod("Data_OnReleaseSurvivor", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyMethod(typeof(Prefixes.MonsterBotEntityMovement).GetMethod("_")));

            HarmonyInstance.Patch(typeof(MonsterBotEntityMovement).GetMethod("Data_OnStartPlaceTotem", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyMethod(typeof(Prefixes.MonsterBotEntityMovement).GetMethod("_")));

            HarmonyInstance.Patch(typeof(MonsterBotEntityMovement).GetMethod("Data_OnStartUsePower", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyMethod(typeof(Prefixes.MonsterBotEntityMovement).GetMethod("_")));

            HarmonyInstance.Patch(typeof(MonsterBotEntityMovement).GetMethod("monsterController_OnUseRadar", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyMethod(typeof(Prefixes.MonsterBotEntityMovement).GetMethod("_")));

            // PlaceTotem is looked up without binding flags, so it must be public.
            HarmonyInstance.Patch(typeof(MonsterData).GetMethod("PlaceTotem"),
                new HarmonyMethod(typeof(Prefixes.MonsterData).GetMethod("PlaceTotem")));

            HarmonyInstance.Patch(typeof(MonsterData).GetMethod("updateSkills", BindingFlags.NonPublic | BindingFlags.Instance),
                new HarmonyMethod(typeof(Prefixes.MonsterData).GetMethod("updateSkills")));

            // Passing null as the prefix argument installs only a postfix, which runs after
            // MonsterData.Update.
            HarmonyInstance.Patch(typeof(MonsterData).GetMethod("Update"),
                null, new HarmonyMethod(typeof(Postfixes.MonsterData).GetMethod("Update")));
        }
    }
}
