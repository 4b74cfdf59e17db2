/*
 * Stand-in for the game maker's shared library: stat buffs, bounded floats, the XZ vector helper
 * and the outline highlighter, with only the members the plug-in and the game stand-in use.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Milkstone.Logic.Buffs
{
    public enum BuffTypes { ADDITIVE, MULTIPLIER }

    public class BuffFloat
    {
        public BuffTypes Type;
        public float Value;

        public BuffFloat(BuffTypes type, float value)
        {
            Type = type;
            Value = value;
        }
    }

    /// <summary>A stat: its base value with its buffs applied, recomputed by UpdateFinalValue.</summary>
    public class BuffedFloat
    {
        public float BaseValue;
        private readonly List<BuffFloat> buffs = new List<BuffFloat>();

        public float Value { get; private set; }

        public BuffedFloat(float baseValue)
        {
            BaseValue = baseValue;
            UpdateFinalValue();
        }

        public bool HasBuff(BuffFloat buff) => buffs.Contains(buff);

        public void AddBuff(BuffFloat buff)
        {
            buffs.Add(buff);
            UpdateFinalValue();
        }

        public void UpdateFinalValue()
        {
            float added = 0f, multiplier = 1f;
            foreach (var buff in buffs)
            {
                if (buff.Type == BuffTypes.MULTIPLIER) multiplier *= buff.Value;
                else added += buff.Value;
            }
            Value = (BaseValue + added) * multiplier;
        }

        public static implicit operator float(BuffedFloat stat) => stat.Value;
    }
}

namespace Milkstone.Utils
{
    /// <summary>A float held between 0 and MaxValue.</summary>
    public class LimitedFloat
    {
        public float MaxValue;
        private float value;

        public LimitedFloat(float maxValue, float value = 0f)
        {
            MaxValue = maxValue;
            Value = value;
        }

        public float Value
        {
            get => value;
            set => this.value = Mathf.Lerp(0f, MaxValue, MaxValue > 0f ? value / MaxValue : 0f);
        }

        public bool IsMaxedOut => value >= MaxValue;
        public float Progress => MaxValue > 0f ? value / MaxValue : 0f;

        public void Reset() => value = 0f;
    }

    public static class VectorExtensions
    {
        public static Vector2 _XZ(this Vector3 v) => new Vector2(v.x, v.z);
    }

    /// <summary>Outline renderer; there is no renderer here, so it draws nothing.</summary>
    public class Highlighter : MonoBehaviour { }
}
