using UnityEngine;

/// <summary>
/// Rotate skybox
/// </summary>
public class IVE_Skybox_Rotation : MonoBehaviour {
	public float StartRotation = 30f;
	public float Speed = -0.2f;

	// Use this for initialization
	void Start () {
		if(RenderSettings.skybox) {
			RenderSettings.skybox.SetFloat("_Rotation", StartRotation);
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(RenderSettings.skybox) {
			// Based on Time.time rather than accumulated deltas, so the angle follows directly
			// from elapsed time.
			RenderSettings.skybox.SetFloat("_Rotation", StartRotation + Time.time * Speed);
		}
	}
}
