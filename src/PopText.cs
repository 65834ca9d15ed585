using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class PopText : MonoBehaviour {

	// Shows the text at the position after the delay, then removes itself after the duration
	public void OnLaunch (string text, Vector3 position, float duration, float delay) {
		Text hText = GetComponent<Text> ();
		hText.text = text;
		hText.enabled = false;
		transform.localPosition = position;

		StartCoroutine (OnShow (hText, duration, delay));
	}

	private IEnumerator OnShow (Text hText, float duration, float delay) {
		yield return new WaitForSeconds (delay);

		hText.enabled = true;

		yield return new WaitForSeconds (duration);

		Destroy (gameObject);
	}
}
