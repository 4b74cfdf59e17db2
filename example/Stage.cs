/*
 * Does the loader's and the game's part: loads the plug-in once as BepInEx would, and builds a
 * small stage with a monster, three survivors, goals, compass items, a totem and an intro.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace BetterCreatureAI.Example
{
    public sealed class Stage
    {
        public StageScript Script = null!;
        public IntroScript Intro = null!;
        public MonsterController Monster = null!;
        public MonsterBotEntityMovement? Bot;
        public List<SurvivorController> Survivors = new();
        public Totem Totem = null!;

        /// <summary>Adds the plug-in to a kept object, so its Awake installs the patches once.</summary>
        public static Plugin LoadPlugin()
        {
            if (Plugin.Instance != null) return Plugin.Instance;
            var loader = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(loader);
            return loader.AddComponent<Plugin>();
        }

        /// <summary>Loads a new stage; the monster is a bot unless bot is false.</summary>
        public static Stage Build(bool bot = true, params MonsterPowers[] powers)
        {
            LoadPlugin();
            Frames.Reset();
            MilkNetworkManager.singleton = null;
            var stage = new Stage();
            var stageObject = new GameObject("Stage");
            stage.Script = stageObject.AddComponent<StageScript>();
            foreach (var position in new[] { new Vector3(40, 0, 0), new Vector3(-40, 0, 0), new Vector3(0, 0, 40) })
                stage.Script.Goals.Add(Place<Goal>("Goal", position));
            foreach (var position in new[] { new Vector3(10, 0, -10), new Vector3(-20, 0, 5) })
                stage.Script.CompassItems.Add(Place<CompassItem>("Compass item", position));
            foreach (var position in new[] { new Vector3(12, 0, 0), new Vector3(25, 0, 5), new Vector3(-30, 0, 0) })
                stage.Survivors.Add(Place<SurvivorController>("Survivor", position));
            stage.Script.Survivors.AddRange(stage.Survivors);
            stage.Monster = Place<MonsterController>("Monster", new Vector3(0, 0, 0));
            stage.Monster.Data.Powers = powers.Length == 4 ? powers : new[] { MonsterPowers.CANDLE_LIGHTBULB, MonsterPowers.LIGHT_GRENADE, MonsterPowers.FLICKER, MonsterPowers.TIMEOUT };
            stage.Script.Monster = stage.Monster;
            if (bot) stage.Bot = stage.Monster.gameObject.AddComponent<MonsterBotEntityMovement>();
            stage.Totem = Place<Totem>("Totem", new Vector3(0, 0, -15));
            stage.Intro = stageObject.AddComponent<IntroScript>();
            return stage;
        }

        /// <summary>Raises an event of a game object, as the game does when it happens.</summary>
        public static void Raise(object source, string eventName, params object[] args)
        {
            ((Delegate?)AccessTools.Field(source.GetType(), eventName).GetValue(source))?.DynamicInvoke(args);
        }

        private static T Place<T>(string name, Vector3 position) where T : Component, new()
        {
            var gameObject = new GameObject(name);
            gameObject.transform.position = position;
            return gameObject.AddComponent<T>();
        }
    }
}
