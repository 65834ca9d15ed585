using UnityEngine;

public class AlertManager : MonoBehaviour {

	private static AlertManager _instance;
	public static AlertManager instance {
		get {
			return _instance;
		}
	}

	// One per scene, so a waiting alert goes away with its scene
	void Start () {
		_instance = this;
	}

	public void PopAlert (string text, int type) {
		PopAlert (text, "OK", type, string.Empty, string.Empty);
	}

	public void PopAlert (string text, int type, string receiverName, string receiverEvent) {
		PopAlert (text, "OK", type, receiverName, receiverEvent);
	}

	// The button closes the alert and sends receiverEvent to the object named receiverName
	public void PopAlert (string text, string confirmText, int type, string receiverName, string receiverEvent) {
		GameObject alert = (GameObject)Instantiate (Resources.Load ("PopAlert", typeof (GameObject)));
		alert.transform.SetParent (transform, false);
		alert.GetComponent<PopAlert> ().OnLaunch (text, confirmText, type, receiverName, receiverEvent);
	}
}
