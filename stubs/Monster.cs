/*
 * Stand-in for the game's monster: its controller, its data (stats, states, cooldowns, powers and
 * totems) and the bot movement components. The methods the plug-in patches are internal and never
 * inlined; the bot's own handlers only log a default reaction and record it in
 * LastDefaultReaction, so it shows whether they ran.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;
using Milkstone.Logic.Buffs;
using Milkstone.Utils;
using Pathfinding;
using UnityEngine;

public class MonsterController : EntityController
{
    public MonsterData Data { get; private set; }
    public bool IsHiding;

    public event Action OnUseRadar;
    public event Action OnUseCompass;

    public BotEntityMovement Movement => GetComponent<BotEntityMovement>();
    public bool IsBot => Movement is MonsterBotEntityMovement;

    private void Awake() => Data = new MonsterData(this);

    private void Update() => Data.Update();

    public SurvivorController GetNearestCatchableSurvivor(bool includeHidden, out float distance)
    {
        var nearest = StageScript.Instance.Survivors.Where(s => s.Data.IsAlive && !s.Data.IsGhost)
            .OrderBy(s => Vector3.Distance(s.transform.position, transform.position)).FirstOrDefault();
        distance = nearest == null ? float.MaxValue : Vector3.Distance(nearest.transform.position, transform.position);
        return nearest;
    }
}

public class MonsterData
{
    public enum MonsterStates { NORMAL, LURKING, TELEPORTING, CATCHING, USING_POWER }
    public enum BuffedStats { SPEED }
    public enum TeleportReason { COOLDOWN, POWER }

    public event Action<SurvivorController> OnCatchSurvivor;
    public event Action OnFlashed;
    public event Action OnIdle;
    public event Action<SurvivorController> OnKillSurvivor;
    public event Action<SurvivorController> OnReleaseSurvivor;
    public event Action OnStartPlaceTotem;
    public event Action<MonsterPowerIndices> OnStartUsePower;

    public MonsterController Controller { get; }
    public MonsterStates State = MonsterStates.NORMAL;
    public MonsterPowers[] Powers = new MonsterPowers[4];
    public float[] PowerCooldownTimes = { 20f, 30f, 40f, 60f };
    public BuffedFloat Speed = new BuffedFloat(5f), Instinct = new BuffedFloat(1f), Resistance = new BuffedFloat(1f),
        CastSpeed = new BuffedFloat(1f), Power = new BuffedFloat(1f), Strength = new BuffedFloat(1f),
        Totems = new BuffedFloat(2f), Horror = new BuffedFloat(1f);
    public LimitedFloat Endurance = new LimitedFloat(100f, 100f);
    public LimitedFloat TeleportCooldown = new LimitedFloat(1f), CompassCooldown = new LimitedFloat(1f);
    public float CompassUseInterval = 30f, DizzySpeed = 0.5f, SpeedBoost;
    public bool IsLosingEndurance, IsDizzy, UnderDirectLight, IsInvisible, IsLightSpeedUp, IsInvulnerable;
    public int TotemsPlaced { get; private set; }

    private float stateStartTime;
    private float teleportCooldownTime = 90f;
    private MonsterPowerIndices? powerBeingUsed;
    private LimitedFloat[] powerCooldowns = Enumerable.Range(0, 4).Select(_ => new LimitedFloat(1f, 1f)).ToArray();
    private LimitedFloat sharedPowerCooldown = new LimitedFloat(1f, 1f);
    private float sharedPowerCooldownTime = 5f;
    private BuffFloat classicPowerBuff = new BuffFloat(BuffTypes.MULTIPLIER, 1f);
    private BuffFloat classicStrengthBuff = new BuffFloat(BuffTypes.MULTIPLIER, 1f);

    public MonsterData(MonsterController controller)
    {
        Controller = controller;
        Horror.AddBuff(classicPowerBuff);
        Speed.AddBuff(classicStrengthBuff);
    }

    public bool IsCatchingOrTeleporting => State == MonsterStates.CATCHING || State == MonsterStates.TELEPORTING;
    public bool IsTotemReady => TotemsPlaced < (int)Totems.Value;

    public float GetBuffedStat(BuffedStats stat) => Speed.Value;
    public MonsterPowers GetPower(MonsterPowerIndices index) => Powers[(int)index];
    public float GetPowerCooldownTime(MonsterPowerIndices index) => PowerCooldownTimes[(int)index];

    /// <summary>True when the monster has the power in a slot whose cooldown, and the shared one, are full.</summary>
    public bool CanUsePower(MonsterPowers power, out MonsterPowerIndices index)
    {
        int slot = Array.IndexOf(Powers, power);
        index = (MonsterPowerIndices)Math.Max(slot, 0);
        return slot >= 0 && powerCooldowns[slot].IsMaxedOut && sharedPowerCooldown.IsMaxedOut && State == MonsterStates.NORMAL;
    }

    public void Update()
    {
        updateSkills(Controller);
        bool busy = State == MonsterStates.TELEPORTING || State == MonsterStates.CATCHING || State == MonsterStates.USING_POWER;
        if (busy && Time.time - stateStartTime >= 1f)
        {
            powerBeingUsed = null;
            SetState(MonsterStates.NORMAL);
            OnIdle?.Invoke();
        }
    }

    /// <summary>Advances every cooldown by the frame's time; in classic mode refreshes the stat buffs.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void updateSkills(MonsterController controller)
    {
        CompassCooldown.Value += Time.deltaTime / CompassUseInterval;
        TeleportCooldown.Value += Time.deltaTime / teleportCooldownTime;
        sharedPowerCooldown.Value += Time.deltaTime / sharedPowerCooldownTime;
        for (int i = 0; i < powerCooldowns.Length; i++)
            powerCooldowns[i].Value += Time.deltaTime / GetPowerCooldownTime((MonsterPowerIndices)i);
        if (GameModesHelper.IsClassic(StageScript.Instance.GameMode))
        {
            classicPowerBuff.Value = GameGlobals.Classic_GetPowerBuffValue(Power.Value);
            classicStrengthBuff.Value = GameGlobals.Classic_GetStrengthBuffValue(Strength.Value);
            Speed.UpdateFinalValue();
            Horror.UpdateFinalValue();
        }
    }

    public void PlaceTotem(bool callHook = true)
    {
        if (!IsTotemReady || Controller.IsHiding) return;
        if (callHook) OnStartPlaceTotem?.Invoke();
        new GameObject("Totem").AddComponent<Totem>().transform.position = Controller.transform.position;
        TotemsPlaced++;
        Debug.Log($"Monster: totem {TotemsPlaced} placed at {Controller.transform.position}");
    }

    public void Teleport()
    {
        SetState(MonsterStates.TELEPORTING);
        Debug.Log("Monster: teleports");
    }

    public void UsedCompass()
    {
        CompassCooldown.Reset();
        Debug.Log("Monster: uses the compass");
    }

    public void UsePower(MonsterPowerIndices index) => OnStartUsePower?.Invoke(index);

    public void UsedPower(MonsterPowerIndices index)
    {
        SetState(MonsterStates.USING_POWER);
        Debug.Log($"Monster: uses {GetPower(index)} ({index})");
    }

    public void StopInvisible() => IsInvisible = false;

    private void StopSpeedBoost() => SpeedBoost = 0f;

    public void PlayerGrabbed(int grabState)
    {
        SetState(MonsterStates.CATCHING);
        Debug.Log($"Monster: grabs a player ({(PlayerGrabScript.PlayerGra)grabState})");
    }

    private void SetState(MonsterStates state)
    {
        State = state;
        stateStartTime = Time.time;
    }
}

/// <summary>Moves an entity along the path its seeker finds; FixedUpdate steers and Update moves.</summary>
public class BotEntityMovement : MonoBehaviour
{
    public event Action<Vector3, float, EntityController> OnNoiseDetected;
    public event Action<MonsterData.TeleportReason> OnStartTeleport;
    public event Action<Totem> OnTotemDetectedSurvivors;

    private float Speed = 5f;
    private Path currentPath;
    private Path lastAssignedPath;
    private int currentWaypoint;
    private Vector3? targetPosition;
    private float targetSpeed;
    private float targetSpeedVel;
    private Vector2 movement;
    private Vector2 aim;
    private Seeker seeker;

    protected virtual void Awake()
    {
        seeker = GetComponent<Seeker>() ?? gameObject.AddComponent<Seeker>();
        seeker.pathCallback = OnPathComplete;
    }

    protected void StartPath(Path p)
    {
        lastAssignedPath = p;
        seeker.StartPath(p);
    }

    private void OnPathComplete(Path p)
    {
        if (p != lastAssignedPath) return;
        currentPath = p;
        currentWaypoint = 0;
    }

    /// <summary>Heads straight for the path's end at full speed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void FixedUpdate()
    {
        Vector3? goal = currentPath != null ? currentPath.vectorPath.Last() : targetPosition;
        Vector3 direction = goal.HasValue ? goal.Value - transform.position : new Vector3();
        direction.y = 0f;
        direction.Normalize();
        movement = new Vector2(direction.x * Speed, direction.z * Speed);
    }

    private void Update()
    {
        transform.position += transform.InverseTransformDirection(new Vector3(movement.x, 0f, movement.y)) * Time.deltaTime;
    }
}

/// <summary>The monster's bot: picks what to chase in MonsterPathLogic and reacts to its events.</summary>
public class MonsterBotEntityMovement : BotEntityMovement
{
    public enum MonsterStates { NONE, PATHING_TO_SURVIVOR, HUNTING_POWERUP }

    public MonsterController Controller { get; private set; }
    public string LastDefaultReaction;

    private MonsterStates state;
    private SurvivorController targetSurvivor;
    private float lastPathUpdate;

    protected override void Awake()
    {
        base.Awake();
        Controller = GetComponent<MonsterController>();
        OnNoiseDetected += BotEntityMovement_OnNoiseDetected;
        OnStartTeleport += BotEntityMovement_OnStartTeleport;
        OnTotemDetectedSurvivors += BotEntityMovement_OnTotemDetectedSurvivors;
        Controller.Data.OnCatchSurvivor += Data_OnCatchSurvivor;
        Controller.Data.OnFlashed += Data_OnFlashed;
        Controller.Data.OnIdle += Data_OnIdle;
        Controller.Data.OnKillSurvivor += Data_OnKillSurvivor;
        Controller.Data.OnReleaseSurvivor += Data_OnReleaseSurvivor;
        Controller.Data.OnStartPlaceTotem += Data_OnStartPlaceTotem;
        Controller.Data.OnStartUsePower += Data_OnStartUsePower;
        Controller.OnUseRadar += monsterController_OnUseRadar;
        StartCoroutine(MonsterPathLogic());
    }

    /// <summary>Chases the nearest survivor, repathing every second.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal IEnumerator MonsterPathLogic()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);
            targetSurvivor = Controller.GetNearestCatchableSurvivor(false, out _);
            if (targetSurvivor == null) continue;
            DefaultReaction(nameof(MonsterPathLogic));
            lastPathUpdate = Time.time;
            StartPath(ABPath.Construct(transform.position, targetSurvivor.transform.position));
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void BotEntityMovement_OnNoiseDetected(Vector3 position, float loudness, EntityController source) => DefaultReaction(nameof(BotEntityMovement_OnNoiseDetected));
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void BotEntityMovement_OnStartTeleport(MonsterData.TeleportReason reason) => DefaultReaction(nameof(BotEntityMovement_OnStartTeleport));
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void BotEntityMovement_OnTotemDetectedSurvivors(Totem totem) => DefaultReaction(nameof(BotEntityMovement_OnTotemDetectedSurvivors));
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void Data_OnCatchSurvivor(SurvivorController survivor) => DefaultReaction(nameof(Data_OnCatchSurvivor));
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void Data_OnFlashed() => DefaultReaction(nameof(Data_OnFlashed));
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void Data_OnIdle() => DefaultReaction(nameof(Data_OnIdle));
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void Data_OnKillSurvivor(SurvivorController survivor) => DefaultReaction(nameof(Data_OnKillSurvivor));
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void Data_OnReleaseSurvivor(SurvivorController survivor) => DefaultReaction(nameof(Data_OnReleaseSurvivor));
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void Data_OnStartPlaceTotem() => DefaultReaction(nameof(Data_OnStartPlaceTotem));
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void Data_OnStartUsePower(MonsterPowerIndices index) => DefaultReaction(nameof(Data_OnStartUsePower));
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void monsterController_OnUseRadar() => DefaultReaction(nameof(monsterController_OnUseRadar));

    private void DefaultReaction(string handler)
    {
        LastDefaultReaction = handler;
        Debug.Log($"Bot default reaction: {handler}");
    }
}
