/*
 * Posts one fixed status to Facebook or Twitter through SoomlaProfile. When ProfileEvents reports
 * a finished social action, it awards the menu's social bonus. The handler is subscribed in Start
 * and removed in OnDestroy, so it lives exactly as long as this object.
 */
using UnityEngine;

namespace Soomla.Profile {

	public class SocialManager : MonoBehaviour {

		private static SocialManager _instance;
		public static SocialManager instance {
			get {
				return _instance;
			}
		}

		private const string sStatus = "Choose your side and join the war!";

		void Start () {
			_instance = this;
			ProfileEvents.OnSocialActionFinished += OnSocialActionFinished;
		}

		void OnDestroy () {
			ProfileEvents.OnSocialActionFinished -= OnSocialActionFinished;
		}

		public void OnShareToFB () {
			SoomlaProfile.UpdateStatus (Provider.FACEBOOK, sStatus);
		}

		public void OnShareToTwitter () {
			SoomlaProfile.UpdateStatus (Provider.TWITTER, sStatus);
		}

		// A finished share earns the social bonus: type 0 for Facebook, 1 for Twitter
		private void OnSocialActionFinished (Provider provider, string payload) {
			// Any provider other than Facebook gives type 1. This needs an active object named
			// "Menu" when the event arrives.
			GameObject.Find ("Menu").GetComponent<Menu> ().OnReceiveSocialBonusExp (provider == Provider.FACEBOOK ? 0 : 1);
		}
	}
}
