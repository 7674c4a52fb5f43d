// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredInt: an int kept in memory under a random
// mask, converting both ways with a plain int.
namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredInt
    {
        static readonly System.Random masks = new System.Random();
        readonly int mask;
        readonly int hidden;

        ObscuredInt(int value)
        {
            mask = masks.Next();
            hidden = value ^ mask;
        }

        int Value => hidden ^ mask;

        public static implicit operator ObscuredInt(int value) => new ObscuredInt(value);
        public static implicit operator int(ObscuredInt value) => value.Value;
        public static ObscuredInt operator ++(ObscuredInt v) => new ObscuredInt(v.Value + 1);
        public static ObscuredInt operator --(ObscuredInt v) => new ObscuredInt(v.Value - 1);
        public override string ToString() => Value.ToString();
        public override bool Equals(object o) => o is ObscuredInt other ? other.Value == Value : o is int i && i == Value;
        public override int GetHashCode() => Value.GetHashCode();
    }
}
