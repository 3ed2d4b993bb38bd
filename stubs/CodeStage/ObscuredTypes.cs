// Stand-in for Anti-Cheat Toolkit's ObscuredTypes: plain value wrappers with the implicit
// conversions and ++/-- (no memory obfuscation). Data files hold their plain values.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredInt
    {
        [UnityEngine.SerializeField] private int m_value;
        public static implicit operator int(ObscuredInt v) => v.m_value;
        public static implicit operator ObscuredInt(int v) => new ObscuredInt { m_value = v };
        public static ObscuredInt operator ++(ObscuredInt v) => v.m_value + 1;
        public static ObscuredInt operator --(ObscuredInt v) => v.m_value - 1;
        public override string ToString() => m_value.ToString();
    }

    /// <summary>
    /// Unlike the toolkit's ObscuredFloat, this stub has no ++ or --.
    /// </summary>
    [Serializable]
    public struct ObscuredFloat
    {
        [UnityEngine.SerializeField] private float m_value;
        public static implicit operator float(ObscuredFloat v) => v.m_value;
        public static implicit operator ObscuredFloat(float v) => new ObscuredFloat { m_value = v };
        public override string ToString() => m_value.ToString();
    }

    [Serializable]
    public struct ObscuredBool
    {
        [UnityEngine.SerializeField] private bool m_value;
        public static implicit operator bool(ObscuredBool v) => v.m_value;
        public static implicit operator ObscuredBool(bool v) => new ObscuredBool { m_value = v };
        public override string ToString() => m_value.ToString();
    }

    /// <summary>
    /// A struct here, unlike the toolkit's class: never null itself, an unset one gives a null
    /// string.
    /// </summary>
    [Serializable]
    public struct ObscuredString
    {
        [UnityEngine.SerializeField] private string m_value;
        public static implicit operator string(ObscuredString v) => v.m_value;
        public static implicit operator ObscuredString(string v) => new ObscuredString { m_value = v };
        public override string ToString() => m_value;
    }
}
