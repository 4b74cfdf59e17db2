/*
 * Starts the plug-in as the game would and plays a short stage, printing what the bot does.
 */
using System;
using System.Linq;
using BetterCreatureAI;
using BetterCreatureAI.Example;
using HarmonyLib;
using UnityEngine;
using States = MonsterBotEntityMovement.MonsterStates;

// Build runs with bot left true, so stage.Bot is set and the null-forgiving operator on the next
// line holds.
var stage = Stage.Build();
var bot = stage.Bot!;
var data = stage.Monster.Data;
Console.WriteLine($"Patches installed: {Harmony.GetAllPatchedMethods().Count()}");
// This is read right after Build, before any frame runs. The stage's own route to play state is
// the intro coroutine, which sends OnIntroFinished only after 8 seconds of frame time (400 frames
// of 0.02 s).
Console.WriteLine($"Intro skipped: play state {stage.Script.IsPlayState}, intro enabled {stage.Intro.enabled}");
Frames.Run();
// Instinct starts at base 1, and the stage's MonsterData adds buffs only to Horror and Speed, so
// any other value here comes from buffs added since Build.
Console.WriteLine($"Instinct with the plug-in's buff: {data.Instinct.Value}");

var lastState = Creature.state(bot);
// 250 frames at the default deltaTime of 0.02 s advance Time.time by 5 seconds, which covers
// several one-second waits of the bot's path coroutine.
for (int frame = 1; frame <= 250; frame++)
{
    Frames.Run();
    if (Creature.state(bot) != lastState)
    {
        lastState = Creature.state(bot);
        // The null-conditional keeps this from throwing while no survivor is targeted.
        Console.WriteLine($"[{Time.time:0.00}s] Bot state {lastState}, target survivor at {Creature.targetSurvivor(bot)?.transform.position}");
    }
    if (frame % 50 == 0)
        Console.WriteLine($"[{Time.time:0.00}s] Steering: monster at {stage.Monster.transform.position}, heading for {Creature.targetPosition(bot)}");
}

// Build placed this survivor at (-30, 0, 0). It is the farthest of the three from the monster's
// start at the origin: 30 against 12 and about 25.5.
var far = stage.Survivors[2];
Creature.state(bot) = States.NONE;
Console.WriteLine($"A noise comes from the survivor at {far.transform.position}");
// Raise reads the event's backing field by reflection and calls DynamicInvoke, so the arguments
// must match Action<Vector3, float, EntityController> exactly; that is why the loudness is 1f, not
// 1.
Stage.Raise(bot, "OnNoiseDetected", far.transform.position, 1f, far);
Console.WriteLine($" -> bot state {Creature.state(bot)}, heading for {Creature.targetPosition(bot)}");

Console.WriteLine("A slammed survivor is close when a noise comes");
// This is the survivor at (12, 0, 0), the nearest to the monster's start.
stage.Survivors[0].gameObject.AddComponent<FixedSlamEffectScript>();
Stage.Raise(bot, "OnNoiseDetected", far.transform.position, 1f, far);

Creature.state(bot) = States.NONE;
Console.WriteLine($"The totem at {stage.Totem.transform.position} sees survivors");
Stage.Raise(bot, "OnTotemDetectedSurvivors", stage.Totem);
Console.WriteLine($" -> bot state {Creature.state(bot)}, heading for {Creature.targetPosition(bot)}");

Creature.state(bot) = States.HUNTING_POWERUP;
// PlaceTotem's own checks pass at this point: Totems has base 2, TotemsPlaced is 0 and Build never
// sets IsHiding. Its body alone would raise OnStartPlaceTotem and count one totem.
stage.Monster.GetNearestCatchableSurvivor(true, out float distance);
data.PlaceTotem();
Console.WriteLine($"Totem while hunting a powerup, survivor {distance:0.0} away: {(data.TotemsPlaced == 0 ? "skipped" : "placed")}");
Creature.state(bot) = States.PATHING_TO_SURVIVOR;
data.PlaceTotem();
// The check reads the running total. If the first call was skipped and this one placed, the total
// is 1 and it prints placed; if both placed, the total is 2 and it prints skipped.
Console.WriteLine($"Totem while pathing to a survivor: {(data.TotemsPlaced == 1 ? "placed" : "skipped")}");

Frames.Run(50);
// The stage's updateSkills adds deltaTime/90 to the teleport cooldown and deltaTime/30 to the
// compass one each frame, capped at 1. After the 301 frames run so far (6.02 s), that alone gives
// about 0.067 and 0.201.
Console.WriteLine($"[{Time.time:0.00}s] Cooldowns: teleport {data.TeleportCooldown.Value:0.000}, compass {data.CompassCooldown.Value:0.000}, postfix throttle {BetterCreatureAI.Postfixes.MonsterData.lastUpdate:0.00}s");
