// Stand-in for Anti-Cheat Toolkit's ObscuredString: a string kept as it is, nothing encoded.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes {
	[Serializable]
	public sealed class ObscuredString {
		readonly string value;

		ObscuredString(string value) {
			this.value = value;
		}

		public static implicit operator ObscuredString(string value) => value == null ? null : new ObscuredString(value);

		public static implicit operator string(ObscuredString value) => value?.value;
	}
}
