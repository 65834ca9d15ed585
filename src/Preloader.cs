using UnityEngine;

public class Preloader : MonoBehaviour {

	// The first scene: settings, the lasting managers, then the menu
	void Start () {
		PlayerPrefs.SetInt ("version", 1);
#if UNITY_ANDROID
		PlayerPrefs.SetInt ("platform", 1);
#elif UNITY_IOS
		PlayerPrefs.SetInt ("platform", 2);
#else
		PlayerPrefs.SetInt ("platform", 0);
#endif

		Menu.bFirstTime = true;

		// Kept within 120..300000, as the menu keeps it
		GameplayManager.iPlayerExperience = Mathf.Clamp (PlayerPrefs.GetInt ("player_experience"), 120, 300000);

		// The NetworkManager keeps itself
		DontDestroyOnLoad (GameObject.Find ("SoundManager"));
		DontDestroyOnLoad (GameObject.Find ("SocialManager"));

		Application.LoadLevel ("Menu");
	}

	public static void AcceptManager () {
		PlayerPrefs.Save ();
	}
}
