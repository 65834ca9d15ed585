/*
 * Sways the camera along sine curves, easing the sway in at start and back out after StopWiggling
 * is called.
 */
using UnityEngine;

public class MenuCamera : MonoBehaviour {

    private float fFactor = 0.0f;
    private float fTargetFactor = 0.0f;

    // Use this for initialization
    void Start () {
        fTargetFactor = 1.0f;
    }
	
	// Update is called once per frame
	void Update () {
        // Closes a tenth of the remaining gap each frame, so the easing speed depends on frame
        // rate.
        fFactor = Mathf.Lerp(fFactor, fTargetFactor, 0.1f);
        float fTime = Time.time;
        transform.position = new Vector3(Mathf.Sin(fTime) * 0.7f * fFactor, Mathf.Sin(fTime * 0.75f) * 0.5f * fFactor, -10.0f);
    }

    public void StopWiggling () {
        fTargetFactor = 0.0f;
    }
}
