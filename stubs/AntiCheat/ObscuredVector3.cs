// Stand-in for Anti-Cheat Toolkit's ObscuredVector3: a Vector3 kept as it is, nothing encoded.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes {
	[Serializable]
	public struct ObscuredVector3 {
		readonly Vector3 value;

		ObscuredVector3(Vector3 value) {
			this.value = value;
		}

		public float y => value.y;

		public float z => value.z;

		public static implicit operator ObscuredVector3(Vector3 value) => new ObscuredVector3(value);

		public static implicit operator Vector3(ObscuredVector3 value) => value.value;
	}
}
