// Stand-in for Anti-Cheat Toolkit's ObscuredBool: a bool kept as it is, nothing encoded.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes {
	[Serializable]
	public struct ObscuredBool {
		readonly bool value;

		ObscuredBool(bool value) {
			this.value = value;
		}

		public static implicit operator ObscuredBool(bool value) => new ObscuredBool(value);

		public static implicit operator bool(ObscuredBool value) => value.value;
	}
}
