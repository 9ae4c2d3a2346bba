/*
 * Holds a material together with an instance id and material slot index.
 */
using UnityEngine;

namespace IVE_Settings {
	public class CustomFxMaterials {
		public int instanceId;
		public Material material;
		public int materialIndex;
	}
}
