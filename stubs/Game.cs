/*
 * Stand-in for the game's stage, survivors, rules and network session: plain state that a host
 * sets up, with the lookups the plug-in calls. No level, no rendering, no networking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Milkstone.Utils;
using UnityEngine;

public enum GameModes { STANDARD, CLASSIC }

public static class GameModesHelper
{
    public static bool IsClassic(GameModes mode) => mode == GameModes.CLASSIC;
}

public enum MonsterPowers
{
    CANDLE_LIGHTBULB, CUCKOO, LIGHT_GRENADE, LIGHT_BOMB, CANDLE_LIGHTBULB_GROW, BLACKOUT, JACKS_MINIONS,
    MULTIPLIER, JACKS_SWAP, SHADOW_TELEPORT, FLICKER, PAPER_STORM, SPEED, TIMEOUT, MASS_TIMEOUT,
    FORCED_IDLE, FORCED_SPRINT, TIMEOUT_TURN_ON, GENERATOR_BREAKER, HAUNT, JINN, BRING_THE_HOUSE_DOWN,
}

public enum MonsterPowerIndices { POWER1, POWER2, POWER3, POWER4 }

/// <summary>The game's tuning formulas.</summary>
public static class GameGlobals
{
    public static float MonsterWalkSpeed(float speed, bool losingEndurance, bool dizzy, bool underDirectLight, float dizzySpeed, bool invisible, float speedBoost, float buffedSpeed, bool lightSpeedUp)
    {
        return speed * (losingEndurance ? 0.6f : 1f) * (dizzy ? dizzySpeed : 1f) * (underDirectLight && !lightSpeedUp ? 0.75f : 1f) * (invisible ? 1.15f : 1f) + speedBoost;
    }

    public static float SurvivorRunSpeed(float tiredness) => Mathf.Lerp(4.2f, 2.5f, tiredness);
    public static float MonsterSkillCooldownFactor(int survivorCount) => 0.5f + 0.125f * survivorCount;
    public static float Classic_GetPowerBuffValue(float power) => 1f + 0.1f * power;
    public static float Classic_GetStrengthBuffValue(float strength) => 1f + 0.1f * strength;
    public static float MonsterUsePowerDuration(MonsterPowers power) => 1.5f;
    public static float SharedPowerCooldown(MonsterPowers power) => 5f;
}

public class MilkNetworkManager : MonoBehaviour
{
    /// <summary>The session; null when playing offline.</summary>
    public static MilkNetworkManager singleton;
    public bool IsHost;
}

public class EntityController : MonoBehaviour { }

public class SurvivorData
{
    public enum SurvivorStates { NORMAL, LURKING }

    public SurvivorStates State;
    public bool IsAlive = true, IsGhost, IsMarked, IsFlashlightDisabled, IsRunning, FlashlightOn = true, FlashlightOffSlowdown;
    public float Stealth = 1f, Tiredness, Speed = 1f, CurrentMonsterVisibility, FlashlightRange = 1.5f;
    public LimitedFloat BatteryLife = new LimitedFloat(1f, 1f);
}

public class SurvivorController : EntityController
{
    public SurvivorData Data = new SurvivorData();
}

public class FixedSlamEffectScript : MonoBehaviour { }

public class PlayerGrabScript : MonoBehaviour
{
    public enum PlayerGra { NONE, GRABBED, STUNNED }
}

public class Totem : MonoBehaviour { }

public class Goal : MonoBehaviour { }

public class CompassItem : MonoBehaviour { }

public class StageScript : MonoBehaviour
{
    public static StageScript Instance;
    public MonsterController Monster;
    public List<SurvivorController> Survivors = new List<SurvivorController>();
    public List<Goal> Goals = new List<Goal>();
    public List<CompassItem> CompassItems = new List<CompassItem>();
    public GameModes GameMode;
    public bool IsFinale;

    public bool IsPlayState { get; private set; }
    public int CurrentSurvivorCount => Survivors.Count(s => s.Data.IsAlive);

    private void Awake() => Instance = this;

    /// <summary>Sent by the intro when it ends.</summary>
    private void OnIntroFinished()
    {
        IsPlayState = true;
        Debug.Log("Stage: intro finished, play state started");
    }

    public Goal GetNearestGoal(Vector3 position) => Nearest(Goals, position);
    public CompassItem GetNearestCompassItem(Vector3 position) => Nearest(CompassItems, position);

    private static T Nearest<T>(List<T> items, Vector3 position) where T : Component
    {
        return items.OrderBy(item => Vector3.Distance(item.transform.position, position)).FirstOrDefault();
    }
}

/// <summary>Plays the stage's opening and then tells the stage it has finished.</summary>
public class IntroScript : MonoBehaviour
{
    private void Awake() => StartCoroutine(Intro());

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal System.Collections.IEnumerator Intro()
    {
        Debug.Log("Intro: playing");
        yield return new WaitForSeconds(8f);
        gameObject.SendMessage("OnIntroFinished", SendMessageOptions.DontRequireReceiver);
    }
}
