// Stand-in for Anti-Cheat Toolkit's ObscuredFloat: a float kept as it is, nothing encoded.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes {
	[Serializable]
	public struct ObscuredFloat {
		readonly float value;

		ObscuredFloat(float value) {
			this.value = value;
		}

		public static implicit operator ObscuredFloat(float value) => new ObscuredFloat(value);

		public static implicit operator float(ObscuredFloat value) => value.value;
	}
}
