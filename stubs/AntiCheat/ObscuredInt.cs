// Stand-in for Anti-Cheat Toolkit's ObscuredInt: an int kept as it is, nothing encoded.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes {
	[Serializable]
	public struct ObscuredInt {
		readonly int value;

		ObscuredInt(int value) {
			this.value = value;
		}

		public static implicit operator ObscuredInt(int value) => new ObscuredInt(value);

		public static implicit operator int(ObscuredInt value) => value.value;

		public static ObscuredInt operator ++(ObscuredInt value) => new ObscuredInt(value.value + 1);

		public static ObscuredInt operator --(ObscuredInt value) => new ObscuredInt(value.value - 1);

		public static bool operator ==(ObscuredInt a, ObscuredInt b) => a.value == b.value;

		public static bool operator !=(ObscuredInt a, ObscuredInt b) => a.value != b.value;

		public override bool Equals(object obj) => obj is ObscuredInt other && value == other.value;

		public override int GetHashCode() => value.GetHashCode();

		public override string ToString() => value.ToString();
	}
}
