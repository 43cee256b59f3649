// Stand-in for Anti-Cheat Toolkit's ObscuredString: a string kept as it is, nothing encoded.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes {
	[Serializable]
	public sealed class ObscuredString : IEquatable<ObscuredString> {
		readonly string value;

		ObscuredString(string value) {
			this.value = value;
		}

		public static implicit operator ObscuredString(string value) => value == null ? null : new ObscuredString(value);

		public static implicit operator string(ObscuredString value) => value?.value;

		public static bool operator ==(ObscuredString a, ObscuredString b) =>
			ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.value == b.value);

		public static bool operator !=(ObscuredString a, ObscuredString b) => !(a == b);

		public bool Equals(ObscuredString other) => !ReferenceEquals(other, null) && value == other.value;

		public override bool Equals(object obj) => obj is ObscuredString other && Equals(other);

		public override int GetHashCode() => value.GetHashCode();

		public override string ToString() => value;
	}
}
