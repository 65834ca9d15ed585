/*
 * Runs the team-selection menu scene. Start finds its UI objects by name and animates them in with
 * iTween, using a long intro the first time and a short one afterwards. It also shows share
 * balloons until the player has posted and asks NetworkManager for game info and rankings. The
 * bButtonsActive flag gates the button handlers: coroutines set it true once the intro has
 * settled, and choosing a team clears it while Outro moves everything off screen and a level is
 * requested. The duel buttons drop the connection, open socket 1 and request a level; the friend
 * duel first reads a name from the on-screen keyboard. GameNotUpToDate and OnGameDisconnected
 * bring the menu back with ShortIntro and reopen socket 0.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;
using Soomla.Profile;
using System.Text.RegularExpressions;

public class Menu : MonoBehaviour {
	/// <summary>
	/// Start plays Intro while this is true and ShortIntro otherwise, and clears it after launching
	/// Intro. Later loads of the menu therefore get the short version until something sets it true
	/// again.
	/// </summary>
	public static bool 			bFirstTime;

	/// <summary>
	/// Gates the button handlers. It is false until OnActivateInterface fires after the intro and
	/// false again once a team is chosen; GameNotUpToDate and OnGameDisconnected set it true
	/// directly.
	/// </summary>
	private bool 				bButtonsActive;

	/// <summary>
	/// Hidden during both intros and shown again by Outro.
	/// </summary>
	private GameObject			hHints;

	private GameObject 			FacebookGroup;
	private GameObject 			TwitterGroup;
	private GameObject 			OpenMenuGroup;
	private GameObject 			StatusBar;
	private GameObject 			DuelMenu;

	/// <summary>
	/// Scene markers whose local positions are the on-screen resting spots of the matching groups.
	/// Off-screen spots are derived from them by shifting 110 units on x: left for the open-menu
	/// group, right for the two share groups.
	/// </summary>
	private GameObject 			FacebookTarget;
	private GameObject 			TwitterTarget;
	private GameObject 			OpenMenuTarget;

	private GameObject 			BlueBackground;
	private GameObject 			RedBackground;

	private GameObject 			DemocracyEagle;
	private GameObject 			FreedomStar;
	private GameObject 			VsGroup;
	private GameObject 			DemocracyGroup;
	private GameObject 			FreedomGroup;

	/// <summary>
	/// Share prompts shown only while the matching posted_to_ flag in PlayerPrefs is still 0.
	/// </summary>
	private GameObject FacebookBalloon;
	private GameObject TwitterBalloon;

	/// <summary>
	/// GameObject.Find only returns active objects, so each named object must be active when the
	/// scene starts or its field stays null.
	/// </summary>
	void Start () {
		bButtonsActive = false;

		hHints = GameObject.Find("Hints");

		FacebookGroup = GameObject.Find("FacebookGroup");
		TwitterGroup = GameObject.Find("TwitterGroup");
		OpenMenuGroup = GameObject.Find("OpenMenuGroup");
		StatusBar = GameObject.Find("StatusBar");
		DuelMenu = GameObject.Find("DuelMenu");
		
		FacebookTarget = GameObject.Find("FacebookTarget");
		TwitterTarget = GameObject.Find("TwitterTarget");
		OpenMenuTarget = GameObject.Find("OpenMenuTarget");

		BlueBackground = GameObject.Find("BlueBackground");
		RedBackground = GameObject.Find("RedBackground");

		DemocracyEagle = GameObject.Find("DemocracyEagle");
		FreedomStar = GameObject.Find("FreedomStar");
		VsGroup = GameObject.Find("VsGroup");
		DemocracyGroup = GameObject.Find("DemocracyGroup");
		FreedomGroup = GameObject.Find("FreedomGroup");

		FacebookBalloon = GameObject.Find("FacebookBalloon");
		TwitterBalloon = GameObject.Find("TwitterBalloon");

		// Prepares each object that the intro and outro animate before the first tweens are added
		// to it.
		iTween.Init(FacebookGroup);
		iTween.Init(TwitterGroup);
		iTween.Init(OpenMenuGroup);
		iTween.Init(StatusBar);
		iTween.Init(DuelMenu);

		iTween.Init(FacebookTarget);
		iTween.Init(TwitterTarget);
		iTween.Init(OpenMenuTarget);

		iTween.Init(BlueBackground);
		iTween.Init(RedBackground);

		iTween.Init(DemocracyEagle);
		iTween.Init(FreedomStar);
		iTween.Init(VsGroup);
		iTween.Init(DemocracyGroup);
		iTween.Init(FreedomGroup);

		// The Facebook balloon pops open at 6.0 s over 0.15 s and is hidden at 6.0 + 3.85 = 9.85
		// s, so it stays fully open for about 3.7 s.
		if(PlayerPrefs.GetInt("posted_to_facebook", 0) == 0)
		{
			// Starts flattened to zero height so that the ScaleTo opens it vertically.
			FacebookBalloon.transform.localScale = new Vector3(1.0f, 0.0f, 1.0f);
			iTween.ScaleTo(FacebookBalloon, iTween.Hash("delay", 6.0f, "scale", new Vector3(1.0f, 1.0f, 1.0f), "easetype", iTween.EaseType.easeOutSine, "time", 0.15f));

			StartCoroutine(OnHideSocialBalloon(FacebookBalloon, 6.0f + 3.85f));
		}
		else
			FacebookBalloon.SetActive(false);

		if(PlayerPrefs.GetInt("posted_to_twitter", 0) == 0)
		{
			TwitterBalloon.transform.localScale = new Vector3(1.0f, 0.0f, 1.0f);
			iTween.ScaleTo(TwitterBalloon, iTween.Hash("delay", 6.15f, "scale", new Vector3(1.0f, 1.0f, 1.0f), "easetype", iTween.EaseType.easeOutSine, "time", 0.15f));

			// The Twitter balloon runs 0.15 s behind the Facebook one: it opens at 6.15 s, is full
			// at 6.3 s and is hidden at 10.0 s, again about 3.7 s fully open.
			StartCoroutine(OnHideSocialBalloon(TwitterBalloon, 6.3f + 3.7f));
		}
		else
			TwitterBalloon.SetActive(false);

		if(bFirstTime)
		{
			StartCoroutine(Intro());
			// 3.16 s falls just after FreedomGroup lands (2.86 + 0.2 = 3.06 s), so the buttons
			// unlock once both sides are in place.
			StartCoroutine(OnActivateInterface(3.16f));
			StartCoroutine(LaunchChooseText(3.16f));
			bFirstTime = false;
		}
		else
		{
			ShortIntro();
			// 0.75 s is when ShortIntro's last elastic tweens, started at 0.25 s and lasting 0.5
			// s, finish.
			StartCoroutine(OnActivateInterface(0.75f));
			StartCoroutine(LaunchChooseText(0.75f));
		}
		
		// The menu works on socket 0; the duel paths disconnect and switch to socket 1.
		NetworkManager.instance.OpenSocket(0);
		NetworkManager.instance.OnGetGameInfo();
		NetworkManager.instance.OnGetRankings();
	}

	/// <summary>
	/// Hides a share balloon after the given delay by shrinking it vertically, then deactivates it.
	/// </summary>
	IEnumerator OnHideSocialBalloon(GameObject balloon, float delay)
	{
		yield return new WaitForSeconds(delay);

		float xScale = balloon.transform.localScale.x;

		// The y scale drops by 10 per second, so starting from 1 it takes about 0.095 s to fall
		// below 0.05.
		while(xScale > 0.05f)
		{
			xScale -= Time.deltaTime * 10;

			balloon.transform.localScale = new Vector3(1.0f, xScale, 1.0f);

			yield return null;
		}

		balloon.SetActive(false);
	}


	/// <summary>
	/// Stores team 1 in the PlayerPrefs key "team", and sets iDuel to 0 so this is not a duel.
	/// bButtonsActive is cleared even when the press was ignored, so afterwards no button responds
	/// until something sets the flag true again.
	/// </summary>
	public void OnDemocracyButtonPressed()
	{
		if(bButtonsActive)
		{
			SoundManager.instance.PlayClick1();

			PlayerPrefs.SetInt("team", 1);
			GameplayManager.iDuel = 0;
			// Started by method name, so renaming StartLevel breaks this call only at run time.
			StartCoroutine("StartLevel");
			// Flashes the blue background to a lighter tint for 0.2 s, then restores the colour it
			// had before.
			StartCoroutine(OnEnlightImage(GameObject.Find("BlueBackground").GetComponent<Image>(), new Color(0.478f, 0.564f, 0.898f, 1.0f)));
		}

		bButtonsActive = false;
	}

	/// <summary>
	/// Same steps as the democracy handler, with team 2 and the red background.
	/// </summary>
	public void OnFreedomyButtonPressed()
	{
		if(bButtonsActive)
		{
			SoundManager.instance.PlayClick1();

			PlayerPrefs.SetInt("team", 2);
			GameplayManager.iDuel = 0;
            StartCoroutine("StartLevel");
			StartCoroutine(OnEnlightImage(GameObject.Find("RedBackground").GetComponent<Image>(), new Color(1.0f, 0.384f, 0.274f, 1.0f)));
		}

		bButtonsActive = false;
	}


	/// <summary>
	/// Stops the menu music when this object is destroyed, for example when the scene is unloaded
	/// for a level.
	/// </summary>
	void OnDestroy()
	{
		SoundManager.instance.StopMenuMusic();
	}


	/// <summary>
	/// Hides the balloon at once. The posted_to_facebook flag and the EXP bonus are set in
	/// OnReceiveSocialBonusExp, not here.
	/// </summary>
	public void OnFacebookButtonPressed()
	{
		if(bButtonsActive)
		{
			FacebookBalloon.SetActive(false);

			SoundManager.instance.PlayClick1();

			Soomla.Profile.SocialManager.instance.OnShareToFB();

			// Uses the alpha-based flash overload, which leaves the image grey once the flash
			// ends.
			StartCoroutine(OnEnlightImage(GameObject.Find("FacebookImage").GetComponent<Image>()));
		}
	}

	public void OnTwitterButtonPressed()
	{
		if(bButtonsActive)
		{
			TwitterBalloon.SetActive(false);

			SoundManager.instance.PlayClick1();

			Soomla.Profile.SocialManager.instance.OnShareToTwitter();

			StartCoroutine(OnEnlightImage(GameObject.Find("TwitterImage").GetComponent<Image>()));
		}
	}

	/// <summary>
	/// Runs the exit animation, then waits 1.5 s before requesting a level that is not a friend
	/// duel. That is longer than Outro's slowest tween, which ends at 0.25 + 0.3 = 0.55 s.
	/// </summary>
	IEnumerator StartLevel()
	{
		Outro();
		FacebookBalloon.SetActive(false);
		TwitterBalloon.SetActive(false);

		// SendMessage calls StopWiggling on every component of the main camera that has it; if
		// none has a receiver, Unity logs an error.
		Camera.main.SendMessage("StopWiggling");

		yield return new WaitForSeconds(1.5f);

		GameplayManager.bFriendDuel = false;
		NetworkManager.instance.OnRequestLevel();
	}


	/// <summary>
	/// Unlocks the buttons after fTime seconds; Start passes a time matched to the intro it chose.
	/// </summary>
	IEnumerator OnActivateInterface(float fTime)
	{
		yield return new WaitForSeconds(fTime);

		bButtonsActive = true;
	}


	/// <summary>
	/// Picks the singular only for exactly 1: 1 gives "1 player", while 0 or 5 give "0 players" and
	/// "5 players".
	/// </summary>
	public void SetPlayersCount(int team_1, int team_2)
	{
		string suffix = " players";
		if(team_1 == 1)
			suffix = " player";
		GameObject.Find("DemocracyPlayersText").GetComponent<Text>().text = "" + team_1 + suffix;

		suffix = " players";
		if(team_2 == 1)
			suffix = " player";
		GameObject.Find("FreedomPlayersText").GetComponent<Text>().text = "" + team_2 + suffix;
	}


	/// <summary>
	/// After fTime seconds, loads the PopText prefab from Resources and launches the prompt 256
	/// units above the MenuGroup centre.
	/// </summary>
	IEnumerator LaunchChooseText(float fTime)
	{
		yield return new WaitForSeconds(fTime);

		GameObject popText = (GameObject)Instantiate(Resources.Load("PopText", typeof(GameObject)));
		// Passing false keeps the prefab's local layout, so the position given to OnLaunch is
		// relative to MenuGroup.
		popText.transform.SetParent(GameObject.Find("MenuGroup").transform, false);
		popText.GetComponent<PopText>().OnLaunch("Choose your side!", new Vector3(0.0f, 256.0f, 0.0f), 1.0f, 0.0f);
	}
	

	/// <summary>
	/// Full first-time intro. It resets everything off screen, waits 0.2 s, starts the voice-over,
	/// music and logo fade, and then queues staggered tweens. Democracy enters at 1.05 s, "vs" at
	/// 2.1 s, Freedom at 2.86 s and the side UI at 3.8 s.
	/// </summary>
	IEnumerator Intro()
	{
		// Compares the camera aspect with 1.77812 and softens the result with the 0.7 power. An
		// aspect of 1.333 gives 0.75, raised to 0.7 about 0.82; an aspect equal to 1.77812 gives
		// exactly 1.
		float scale_ratio = Mathf.Pow(Camera.main.aspect / 1.77812f, 0.7f);

		// Puts each element at its start: the backgrounds 6000 units out to the sides, the emblems
		// and team groups off left and right, and VsGroup at zero scale.
		BlueBackground.transform.localPosition = new Vector3(-6000.0f, 0.0f, 3000.0f);
		RedBackground.transform.localPosition = new Vector3(6000.0f, 0.0f, 3000.0f);

		DemocracyEagle.transform.localPosition = new Vector3(-1856.0f, 188.0f, 400.0f);
		FreedomStar.transform.localPosition = new Vector3(1804.0f, -82.0f, 400.0f);
		VsGroup.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
		FreedomGroup.transform.localPosition = new Vector3(800.0f, -120.0f, 0.0f);
		DemocracyGroup.transform.localPosition = new Vector3(-800.0f, 120.0f, 0.0f);

		// Multiplies the scene's scale once; ShortIntro, which may follow in the same scene, sets it
		// from 1 so that it is not scaled twice.
		FreedomGroup.transform.localScale = FreedomGroup.transform.localScale * scale_ratio;
		DemocracyGroup.transform.localScale = DemocracyGroup.transform.localScale * scale_ratio;

		// Saves the on-screen marker position as the tween target, then parks the group 110 units
		// to the left; the Twitter and Facebook groups below are parked 110 units to the right.
		Vector3 OpenMenuGroupPosition = OpenMenuTarget.transform.localPosition;
		Vector3 OpenMenuGroupOffscreenPosition = OpenMenuGroupPosition;
		OpenMenuGroupOffscreenPosition.x -= 110;
		OpenMenuGroup.transform.localPosition = OpenMenuGroupOffscreenPosition;

		Vector3 TwitterGroupPosition = TwitterTarget.transform.localPosition;
		Vector3 TwitterGroupOffscreenPosition = TwitterGroupPosition;
		TwitterGroupOffscreenPosition.x += 110;
		TwitterGroup.transform.localPosition = TwitterGroupOffscreenPosition;

		Vector3 FacebookGroupPosition = FacebookTarget.transform.localPosition;
		Vector3 FacebookGroupOffscreenPosition = FacebookGroupPosition;
		FacebookGroupOffscreenPosition.x += 110;
		FacebookGroup.transform.localPosition = FacebookGroupOffscreenPosition;

		// The status bar starts 55 units below its resting y of -350, and the duel menu 55 units
		// above its resting y of 295.
		StatusBar.transform.localPosition = new Vector3(0.0f, -405.0f, 0.0f);
		DuelMenu.transform.localPosition = new Vector3(0.0f, 350.0f, 0.0f);

		hHints.gameObject.SetActive(false);

		yield return new WaitForSeconds(0.2f);

		SoundManager.instance.PlayVoiceOver();
		SoundManager.instance.PlayMenuMusic();

		// Fades the logo from its current alpha to 0 over 0.25 s; OnFadeImage then disables it.
		StartCoroutine(OnFadeImage(GameObject.Find("DvFLogo").GetComponent<Image>(), 0.0f, 0.25f));

		// The delay sums to 1.05 s. The group eases in over 0.2 s, and the eagle springs in over
		// 0.5 s.
		iTween.MoveTo(DemocracyGroup, iTween.Hash("delay", 0.5f + 0.25f + 0.15f + 0.15f, "islocal", true, "position", new Vector3(0, 120, 0), "easetype", iTween.EaseType.easeOutCubic, "time", 0.2f));
		iTween.MoveTo(DemocracyEagle, iTween.Hash("delay", 0.5f + 0.25f + 0.15f + 0.15f, "islocal", true, "position", new Vector3(-656f, 188f, 400f), "easetype", iTween.EaseType.easeOutElastic, "time", 0.5f));
		// VsGroup grows to scale_ratio rather than 1, so it matches the rescaled team groups.
		iTween.ScaleTo(VsGroup, iTween.Hash("delay", 2.1f, "scale", new Vector3(1.0f, 1.0f, 1.0f) * scale_ratio, "easetype", iTween.EaseType.easeOutElastic, "time", 0.5f));
		iTween.MoveTo(FreedomGroup, iTween.Hash("delay", 2.86f, "islocal", true, "position", new Vector3(0, -120, 0), "easetype", iTween.EaseType.easeOutCubic, "time", 0.2f));
		iTween.MoveTo(FreedomStar, iTween.Hash("delay", 2.86f, "islocal", true, "position", new Vector3(604f, -82f, 400f), "easetype", iTween.EaseType.easeOutElastic, "time", 0.5f));
		// The backgrounds bounce in at 0.4 s, before any emblem moves.
		iTween.MoveTo(RedBackground, iTween.Hash("delay", 0.4f, "islocal", true, "position", new Vector3(0, 0, 3000f), "easetype", iTween.EaseType.easeOutBounce, "time", 0.3f));
		iTween.MoveTo(BlueBackground, iTween.Hash("delay", 0.4f, "islocal", true, "position", new Vector3(0, 0, 3000f), "easetype", iTween.EaseType.easeOutBounce, "time", 0.3f));
		
		// The status bar, duel menu and side groups slide in together at 3.8 s, after the buttons
		// have already unlocked at 3.16 s.
		iTween.MoveTo(StatusBar, iTween.Hash("delay", 3.8f, "islocal", true, "position", new Vector3(0, -350, 0), "easetype", iTween.EaseType.easeOutCubic, "time", 0.15f));
		iTween.MoveTo(DuelMenu, iTween.Hash("delay", 3.8f, "islocal", true, "position", new Vector3(0, 295, 0), "easetype", iTween.EaseType.easeOutCubic, "time", 0.15f));
		iTween.MoveTo(OpenMenuGroup, iTween.Hash("delay", 3.8f, "islocal", true, "position", OpenMenuGroupPosition, "easetype", iTween.EaseType.easeOutCubic, "time", 0.15f));
		iTween.MoveTo(TwitterGroup, iTween.Hash("delay", 3.8f, "islocal", true, "position", TwitterGroupPosition, "easetype", iTween.EaseType.easeOutCubic, "time", 0.15f));
		iTween.MoveTo(FacebookGroup, iTween.Hash("delay", 3.8f, "islocal", true, "position", FacebookGroupPosition, "easetype", iTween.EaseType.easeOutCubic, "time", 0.15f));
	}

	/// <summary>
	/// Gives the same layout reset as Intro, without the wait, voice-over or logo fade. Every entry
	/// tween starts at 0.25 s and the side UI at 0.35 s. As a plain method it also serves the
	/// network callbacks that restore the menu.
	/// </summary>
	void ShortIntro()
	{
		float scale_ratio = Mathf.Pow(Camera.main.aspect / 1.77812f, 0.7f);

		BlueBackground.transform.localPosition = new Vector3(-6000.0f, 0.0f, 3000.0f);
		RedBackground.transform.localPosition = new Vector3(6000.0f, 0.0f, 3000.0f);

		DemocracyEagle.transform.localPosition = new Vector3(-1856.0f, 188.0f, 400.0f);
		FreedomStar.transform.localPosition = new Vector3(1804.0f, -82.0f, 400.0f);
		VsGroup.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
		FreedomGroup.transform.localPosition = new Vector3(800.0f, -120.0f, 0.0f);
		DemocracyGroup.transform.localPosition = new Vector3(-800.0f, 120.0f, 0.0f);

		FreedomGroup.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f) * scale_ratio;
		DemocracyGroup.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f) * scale_ratio;

		Vector3 OpenMenuGroupPosition = OpenMenuTarget.transform.localPosition;
		Vector3 OpenMenuGroupOffscreenPosition = OpenMenuGroupPosition;
		OpenMenuGroupOffscreenPosition.x -= 110;
		OpenMenuGroup.transform.localPosition = OpenMenuGroupOffscreenPosition;

		Vector3 TwitterGroupPosition = TwitterTarget.transform.localPosition;
		Vector3 TwitterGroupOffscreenPosition = TwitterGroupPosition;
		TwitterGroupOffscreenPosition.x += 110;
		TwitterGroup.transform.localPosition = TwitterGroupOffscreenPosition;

		Vector3 FacebookGroupPosition = FacebookTarget.transform.localPosition;
		Vector3 FacebookGroupOffscreenPosition = FacebookGroupPosition;
		FacebookGroupOffscreenPosition.x += 110;
		FacebookGroup.transform.localPosition = FacebookGroupOffscreenPosition;

		StatusBar.transform.localPosition = new Vector3(0.0f, -405.0f, 0.0f);
		DuelMenu.transform.localPosition = new Vector3(0.0f, 350.0f, 0.0f);

		hHints.gameObject.SetActive(false);

		SoundManager.instance.PlayMenuMusic();

		// The logo is hidden at once instead of faded.
		GameObject.Find("DvFLogo").GetComponent<Image>().enabled = false;

		iTween.MoveTo(DemocracyGroup, iTween.Hash("delay", 0.25f, "islocal", true, "position", new Vector3(0, 120, 0), "easetype", iTween.EaseType.easeOutCubic, "time", 0.2f));
		iTween.MoveTo(DemocracyEagle, iTween.Hash("delay", 0.25f, "islocal", true, "position", new Vector3(-656f, 188f, 400f), "easetype", iTween.EaseType.easeOutElastic, "time", 0.5f));
		iTween.ScaleTo(VsGroup, iTween.Hash("delay", 0.25f, "scale", new Vector3(1.0f, 1.0f, 1.0f) * scale_ratio, "easetype", iTween.EaseType.easeOutElastic, "time", 0.5f));
		iTween.MoveTo(FreedomGroup, iTween.Hash("delay", 0.25f, "islocal", true, "position", new Vector3(0, -120, 0), "easetype", iTween.EaseType.easeOutCubic, "time", 0.2f));
		iTween.MoveTo(FreedomStar, iTween.Hash("delay", 0.25f, "islocal", true, "position", new Vector3(604f, -82f, 400f), "easetype", iTween.EaseType.easeOutElastic, "time", 0.5f));
		iTween.MoveTo(RedBackground, iTween.Hash("delay", 0.25f, "islocal", true, "position", new Vector3(0, 0, 3000f), "easetype", iTween.EaseType.easeOutBounce, "time", 0.3f));
		iTween.MoveTo(BlueBackground, iTween.Hash("delay", 0.25f, "islocal", true, "position", new Vector3(0, 0, 3000f), "easetype", iTween.EaseType.easeOutBounce, "time", 0.3f));
		
		iTween.MoveTo(StatusBar, iTween.Hash("delay", 0.1f + 0.25f, "islocal", true, "position", new Vector3(0, -350, 0), "easetype", iTween.EaseType.easeOutCubic, "time", 0.15f));
		iTween.MoveTo(DuelMenu, iTween.Hash("delay", 0.1f + 0.25f, "islocal", true, "position", new Vector3(0, 295, 0), "easetype", iTween.EaseType.easeOutCubic, "time", 0.15f));
		iTween.MoveTo(OpenMenuGroup, iTween.Hash("delay", 0.1f + 0.25f, "islocal", true, "position", OpenMenuGroupPosition, "easetype", iTween.EaseType.easeOutCubic, "time", 0.15f));
		iTween.MoveTo(TwitterGroup, iTween.Hash("delay", 0.1f + 0.25f, "islocal", true, "position", TwitterGroupPosition, "easetype", iTween.EaseType.easeOutCubic, "time", 0.15f));
		iTween.MoveTo(FacebookGroup, iTween.Hash("delay", 0.1f + 0.25f, "islocal", true, "position", FacebookGroupPosition, "easetype", iTween.EaseType.easeOutCubic, "time", 0.15f));
	}

	/// <summary>
	/// Sends every menu element back to the off-screen spots that the intros start from, and shows
	/// the hints.
	/// </summary>
	public void Outro()
	{
		// Pauses any tweens still running on each element, for example when a team is chosen
		// during the intro, before the exit tweens are added.
		iTween.Pause(BlueBackground);
		iTween.Pause(RedBackground);

		iTween.Pause(DemocracyEagle);
		iTween.Pause(FreedomStar);
		iTween.Pause(VsGroup);
		iTween.Pause(DemocracyGroup);
		iTween.Pause(FreedomGroup);
		
		iTween.Pause(FacebookGroup);
		iTween.Pause(TwitterGroup);
		iTween.Pause(OpenMenuGroup);
		iTween.Pause(StatusBar);
		iTween.Pause(DuelMenu);

		// Recomputes the same 110-unit offsets from the markers that the intros use.
		Vector3 OpenMenuGroupOffscreenPosition = OpenMenuTarget.transform.localPosition;
		OpenMenuGroupOffscreenPosition.x -= 110;

		Vector3 TwitterGroupOffscreenPosition = TwitterTarget.transform.localPosition;
		TwitterGroupOffscreenPosition.x += 110;

		Vector3 FacebookGroupOffscreenPosition = FacebookTarget.transform.localPosition;
		FacebookGroupOffscreenPosition.x += 110;

		hHints.gameObject.SetActive(true);

		iTween.MoveTo(DemocracyGroup, iTween.Hash("delay", 0.0f, "islocal", true, "position", new Vector3(-800, 120, 0), "easetype", iTween.EaseType.easeInCubic, "time", 0.2f));
		iTween.MoveTo(DemocracyEagle, iTween.Hash("delay", 0.0f, "islocal", true, "position", new Vector3(-1856f, 188f, 400f), "easetype", iTween.EaseType.easeInCubic, "time", 0.5f));
		iTween.ScaleTo(VsGroup, iTween.Hash("delay", 0.0f, "scale", new Vector3(0.0f, 0.0f, 0.0f), "easetype", iTween.EaseType.easeInCubic, "time", 0.5f));
		iTween.MoveTo(FreedomGroup, iTween.Hash("delay", 0.0f, "islocal", true, "position", new Vector3(800, -120, 0), "easetype", iTween.EaseType.easeInCubic, "time", 0.2f));
		iTween.MoveTo(FreedomStar, iTween.Hash("delay", 0.0f, "islocal", true, "position", new Vector3(1804, -82, 400f), "easetype", iTween.EaseType.easeInCubic, "time", 0.5f));
		// The backgrounds wait 0.25 s so that the emblems leave first; both finish by 0.55 s.
		iTween.MoveTo(RedBackground, iTween.Hash("delay", 0.25f, "islocal", true, "position", new Vector3(6000f, 0, 3000f), "easetype", iTween.EaseType.easeInCubic, "time", 0.3f));
		iTween.MoveTo(BlueBackground, iTween.Hash("delay", 0.25f, "islocal", true, "position", new Vector3(-6000f, 0, 3000f), "easetype", iTween.EaseType.easeInCubic, "time", 0.3f));

		// The status bar and duel menu go to -400 and 345, 50 units past their resting spots.
		iTween.MoveTo(StatusBar, iTween.Hash("delay", 0f, "islocal", true, "position", new Vector3(0, -400, 0), "easetype", iTween.EaseType.easeInCubic, "time", 0.15f));
		iTween.MoveTo(DuelMenu, iTween.Hash("delay", 0f, "islocal", true, "position", new Vector3(0, 345, 0), "easetype", iTween.EaseType.easeInCubic, "time", 0.15f));
		iTween.MoveTo(OpenMenuGroup, iTween.Hash("delay", 0f, "islocal", true, "position", OpenMenuGroupOffscreenPosition, "easetype", iTween.EaseType.easeInCubic, "time", 0.15f));
		iTween.MoveTo(TwitterGroup, iTween.Hash("delay", 0f, "islocal", true, "position", TwitterGroupOffscreenPosition, "easetype", iTween.EaseType.easeInCubic, "time", 0.15f));
		iTween.MoveTo(FacebookGroup, iTween.Hash("delay", 0f, "islocal", true, "position", FacebookGroupOffscreenPosition, "easetype", iTween.EaseType.easeInCubic, "time", 0.15f));
	}

	/// <summary>
	/// Tells MenuCanvas to open its menu and slides the side UI off 0.2 s later;
	/// CloseMenuButtonPressed brings it back. bButtonsActive is left unchanged.
	/// </summary>
	public void OpenMenuButtonPressed()
	{
		if(bButtonsActive)
		{
			GameObject.Find("MenuCanvas").SendMessage("OnOpenMenuButtonPressed");
			SoundManager.instance.PlayClick1();
			// Shows white for 0.2 s, then sets 50% grey whatever the image's colour was before.
			StartCoroutine(OnEnlightImage(GameObject.Find("OpenMenuImage").GetComponent<Image>(), new Color(0.5f, 0.5f, 0.5f, 1.0f), Color.white));

			Vector3 OpenMenuGroupOffscreenPosition = OpenMenuTarget.transform.localPosition;
			OpenMenuGroupOffscreenPosition.x -= 110;
			
			Vector3 TwitterGroupOffscreenPosition = TwitterTarget.transform.localPosition;
			TwitterGroupOffscreenPosition.x += 110;
			
			Vector3 FacebookGroupOffscreenPosition = FacebookTarget.transform.localPosition;
			FacebookGroupOffscreenPosition.x += 110;
			
			iTween.MoveTo(OpenMenuGroup, iTween.Hash("delay", 0.2f, "islocal", true, "position", OpenMenuGroupOffscreenPosition, "easetype", iTween.EaseType.easeInCubic, "time", 0.15f));
			iTween.MoveTo(TwitterGroup, iTween.Hash("delay", 0.2f, "islocal", true, "position", TwitterGroupOffscreenPosition, "easetype", iTween.EaseType.easeInCubic, "time", 0.15f));
			iTween.MoveTo(FacebookGroup, iTween.Hash("delay", 0.2f, "islocal", true, "position", FacebookGroupOffscreenPosition, "easetype", iTween.EaseType.easeInCubic, "time", 0.15f));
			
			iTween.MoveTo(StatusBar, iTween.Hash("delay", 0.2f, "islocal", true, "position", new Vector3(0, -400, 0), "easetype", iTween.EaseType.easeInCubic, "time", 0.15f));
			iTween.MoveTo(DuelMenu, iTween.Hash("delay", 0.2f, "islocal", true, "position", new Vector3(0, 345, 0), "easetype", iTween.EaseType.easeInCubic, "time", 0.15f));
		}
	}

	/// <summary>
	/// Flashes the status background, then runs the same open-menu steps, which repeat the
	/// bButtonsActive check.
	/// </summary>
	public void OpenMenuStatusButtonPressed()
	{
		if(bButtonsActive)
		{
			StartCoroutine(OnEnlightImage(GameObject.Find("ProgressStatusBackground").GetComponent<Image>(), new Color(0.75f, 0.75f, 0.75f, 1.0f)));
			OpenMenuButtonPressed();
		}
	}

	/// <summary>
	/// Flashes both bars, then after 0.2 s requests a random duel.
	/// </summary>
	public void OnRandomDuelButtonPressed()
	{
		if(bButtonsActive)
		{	
			SoundManager.instance.PlayClick1();
			
			// This overload ends on the given start colour, so both bars are left near-black
			// (0.125) after a 0.95 white flash.
			StartCoroutine(OnEnlightImage(GameObject.Find("RandomDuelLeftBar").GetComponent<Image>(), new Color(0.125f, 0.125f, 0.125f, 1.0f), Color.white * 0.95f));
			StartCoroutine(OnEnlightImage(GameObject.Find("RandomDuelRightBar").GetComponent<Image>(), new Color(0.125f, 0.125f, 0.125f, 1.0f), Color.white * 0.95f));
			
			StartCoroutine("OnRandomDuel");
		}
	}

	/// <summary>
	/// Opens the waiting alert, marks the game as a non-friend duel and reconnects on socket 1
	/// before asking for a level.
	/// </summary>
	IEnumerator OnRandomDuel()
	{
		yield return new WaitForSeconds(0.2f);

		// The CANCEL button is routed by name to NetworkManager's OnCancelDuelRequesting.
		AlertManager.instance.PopAlert("Waiting for player...", "CANCEL", 0, "NetworkManager", "OnCancelDuelRequesting");

		GameplayManager.iDuel = 1;
		GameplayManager.bFriendDuel = false;

		// The current connection is dropped before socket 1 opens; an empty friend name is passed,
		// unlike the friend path.
		NetworkManager.instance.OnDisconnect();
		NetworkManager.instance.OpenSocket(1);
		NetworkManager.instance.OnSetFriendDuelPlayerName(string.Empty);
		NetworkManager.instance.OnRequestLevel();
	}

	public void OnFriendDuelButtonPressed()
	{
		if(bButtonsActive)
		{
			SoundManager.instance.PlayClick1();

			StartCoroutine(OnEnlightImage(GameObject.Find("FriendDuelLeftBar").GetComponent<Image>(), new Color(0.125f, 0.125f, 0.125f, 1.0f), Color.white * 0.95f));
			StartCoroutine(OnEnlightImage(GameObject.Find("FriendDuelRightBar").GetComponent<Image>(), new Color(0.125f, 0.125f, 0.125f, 1.0f), Color.white * 0.95f));
			
			StartCoroutine("OnFriendDuel");
		}
	}

	IEnumerator OnFriendDuel()
	{
		yield return new WaitForSeconds(0.2f);
		// The callback is located by this class's type name, so renaming OnFriendDuelPlayerName or
		// the class breaks the NEXT button.
		AlertManager.instance.PopAlert("Enter your friend's player name", "NEXT", 0, this.GetType().Name, "OnFriendDuelPlayerName");
	}

	/// <summary>
	/// Public because the NEXT button of the alert reaches it by name; it opens the name keyboard.
	/// </summary>
	public void OnFriendDuelPlayerName()
	{
		StartCoroutine("OpenGetPlayerNameKeyboard");
	}

	/// <summary>
	/// Reads a friend's name from the on-screen keyboard, cleaning it every frame, and starts a
	/// friend duel if the finished name is long enough.
	/// </summary>
	IEnumerator OpenGetPlayerNameKeyboard()
	{
		// The arguments request an ASCII-capable keyboard with autocorrection off, a single line,
		// no secure input and no alert mode; the field is prefilled with the last name used.
		TouchScreenKeyboard keyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.ASCIICapable, false, false, false, false);
		keyboard.text = PlayerPrefs.GetString("last_friend_player_name", string.Empty);
		
		while(keyboard.active)
		{
			yield return null;
			string player_name = keyboard.text;
			
			// Each frame cuts the text to 8 characters and then strips it, writing the result back
			// so the field shows the cleaned name. For example, "abc-defghij" becomes "abc-defg",
			// then "ABCDEFG".
			if(player_name.Length > 8)
				player_name= player_name.Substring(0, 8);
			
			keyboard.text = StripUnallowedCharacters(player_name);
		}

		// Strips once more after the keyboard closes, since the loop's last pass ran before the
		// final edit was read.
		string friend_player_name = keyboard.text;
		friend_player_name = StripUnallowedCharacters(friend_player_name);

		// Only a finished entry of 3 to 8 characters starts a friend duel, and only a finished
		// shorter entry pops the too-short alert; a cancelled keyboard does neither.
		if(keyboard.done && friend_player_name.Length > 2 && friend_player_name.Length < 9)
		{
			PlayerPrefs.SetString("last_friend_player_name", friend_player_name);

			AlertManager.instance.PopAlert("Waiting for " + friend_player_name + "...", "CANCEL", 0, "NetworkManager", "OnCancelDuelRequesting");

			GameplayManager.iDuel = 1;
			GameplayManager.bFriendDuel = true;

			NetworkManager.instance.OnDisconnect();
			NetworkManager.instance.OpenSocket(1);
			NetworkManager.instance.OnSetFriendDuelPlayerName(friend_player_name);
			NetworkManager.instance.OnRequestLevel();
		}
		else if(keyboard.done && friend_player_name.Length < 4)
			AlertManager.instance.PopAlert("Friend player name is too short!", 0);
	}
	
	/// <summary>
	/// Uppercases the text, then removes anything that is not an ASCII letter or digit. For
	/// example, "ab-c 1" becomes "ABC1", and letters outside ASCII are dropped.
	/// </summary>
	string StripUnallowedCharacters(string text)
	{
		text = text.ToUpper();

		Regex rgx = new Regex("[^a-zA-Z0-9]");
		return rgx.Replace(text, string.Empty);
	}
	
	/// <summary>
	/// Returns the side UI to the marker positions, delayed 0.7 s, presumably to let the menu close
	/// first.
	/// </summary>
	public void CloseMenuButtonPressed()
	{
		// Marker positions are read at call time, so the groups land on the same spots the intros
		// use.
		Vector3 OpenMenuGroupPosition = OpenMenuTarget.transform.localPosition;
		Vector3 TwitterGroupPosition = TwitterTarget.transform.localPosition;
		Vector3 FacebookGroupPosition = FacebookTarget.transform.localPosition;
		
		iTween.MoveTo(OpenMenuGroup, iTween.Hash("delay", 0.7f, "islocal", true, "position", OpenMenuGroupPosition, "easetype", iTween.EaseType.easeInCubic, "time", 0.15f));
		iTween.MoveTo(TwitterGroup, iTween.Hash("delay", 0.7f, "islocal", true, "position", TwitterGroupPosition, "easetype", iTween.EaseType.easeInCubic, "time", 0.15f));
		iTween.MoveTo(FacebookGroup, iTween.Hash("delay", 0.7f, "islocal", true, "position", FacebookGroupPosition, "easetype", iTween.EaseType.easeInCubic, "time", 0.15f));
		
		// The status bar and duel menu return to their resting heights of -350 and 295.
		iTween.MoveTo(StatusBar, iTween.Hash("delay", 0.7f, "islocal", true, "position", new Vector3(0, -350, 0), "easetype", iTween.EaseType.easeOutCubic, "time", 0.15f));
		iTween.MoveTo(DuelMenu, iTween.Hash("delay", 0.7f, "islocal", true, "position", new Vector3(0, 295, 0), "easetype", iTween.EaseType.easeOutCubic, "time", 0.15f));
	}


	//Overlay flash ON on Image with custom flashing color
	IEnumerator OnEnlightImage(Image targetImage, Color startColor, Color enlightColor)
	{
		// Shows enlightColor for 0.2 s, then sets startColor, not the colour the image had before.
		targetImage.color = enlightColor;
		yield return new WaitForSeconds(0.2f);
		targetImage.color = startColor;
	}
	
	//Overlay flash ON on Image with custom flashing color
	IEnumerator OnEnlightImage(Image targetImage, Color enlightColor)
	{
		// Saves the current colour and restores it after the 0.2 s flash.
		Color normal_color = targetImage.color;
		targetImage.color = enlightColor;
		yield return new WaitForSeconds(0.2f);
		targetImage.color = normal_color;
	}


	//Overlay flash ON on Image
	IEnumerator OnEnlightImage(Image targetImage)
	{	
		// Flashes white at five times the alpha, then sets 50% grey with the original alpha. An
		// alpha of 0.1 flashes at 0.5 and returns to 0.1, but the image always ends grey.
		float alpha = targetImage.color.a;
		
		targetImage.color = new Color(1.0f, 1.0f, 1.0f, Mathf.Clamp01(alpha * 5.0f));
		yield return new WaitForSeconds(0.2f);
		targetImage.color = new Color(0.5f, 0.5f, 0.5f, alpha);
	}


	/// <summary>
	/// If the menu is locked, for example after a team was chosen and Outro ran, this unlocks it
	/// and replays ShortIntro. It then reconnects on socket 0 and opens the store page for the
	/// player's platform.
	/// </summary>
	public void GameNotUpToDate()
	{
		if(!bButtonsActive)
		{
			bButtonsActive = true;
			
			ShortIntro();
		}

		NetworkManager.instance.OnDisconnect();
		NetworkManager.instance.OpenSocket(0);

		// Only platform values 1 and 2 open a page; any other value, including the default 0 when
		// the key is unset, opens nothing.
		int iPlayerPlatform = PlayerPrefs.GetInt("platform");

		if(iPlayerPlatform == 1)
			Application.OpenURL("market://play.google.com/store/apps/details?id=com.syviria.democracyvsfreedom");
		else if(iPlayerPlatform == 2)
			Application.OpenURL("https://itunes.apple.com/us/app/democracy-vs-freedom/id995757270");

		print("I'm not up to date!");
	}


	/// <summary>
	/// Type 0 is the Facebook share and type 1 the Twitter share. Each pays 500 EXP once, because
	/// the posted_to_ flag is saved.
	/// </summary>
	public void OnReceiveSocialBonusExp(int type)
	{
		int iCurrentExperience = GameplayManager.iPlayerExperience;

		if(type == 0)
		{
			if(PlayerPrefs.GetInt("posted_to_facebook", 0) == 0)
			{
				AlertManager.instance.PopAlert("Thanks! You've received 500 <color=#96f363>EXP</color>!", 0);

				PlayerPrefs.SetInt("posted_to_facebook", 1);
				iCurrentExperience += 500;
			}
		}

		if(type == 1)
		{
			if(PlayerPrefs.GetInt("posted_to_twitter", 0) == 0)
			{
				AlertManager.instance.PopAlert("Thanks! You've received 500 <color=#96f363>EXP</color>!", 0);
				
				PlayerPrefs.SetInt("posted_to_twitter", 1);
				iCurrentExperience += 500;
			}
		}

		// The total is clamped and saved even when no bonus was paid. For example, 299800 + 500 =
		// 300300 is clamped to 300000.
		iCurrentExperience = Mathf.Clamp(iCurrentExperience, 120, 300000);
		PlayerPrefs.SetInt("player_experience", iCurrentExperience);
		Preloader.AcceptManager();

		GameplayManager.iPlayerExperience = iCurrentExperience;
		// Level is floor(sqrt(exp / 120)) clamped to 1..50; the division is integer, so 1000 exp
		// gives 1000/120 = 8, sqrt 2.83, level 2. It is taken after the bonus, so the refresh
		// shows the level that the bonus reached.
		int iCurrentLevel = (int)Mathf.Clamp(Mathf.Floor(Mathf.Sqrt(iCurrentExperience  / 120)), 1.0f, 50.0f);
		GameObject.Find("MenuCanvas").SendMessage("OnRefreshPlayerData", iCurrentLevel);
	}


	/// <summary>
	/// Restores the menu like GameNotUpToDate, unlocking it and replaying ShortIntro if needed,
	/// then reconnects on socket 0.
	/// </summary>
	public void OnGameDisconnected()
	{
		if(!bButtonsActive)
		{
			bButtonsActive = true;
			
			ShortIntro();
		}

		NetworkManager.instance.OnDisconnect();
		NetworkManager.instance.OpenSocket(0);
	}


	/// <summary>
	/// Enables the image and lerps its alpha from the current value to targetOpacity over
	/// fadingTime seconds, forcing RGB to white. For example, fading from 1 to 0 over 0.25 s gives
	/// an alpha of 0.5 at 0.125 s.
	/// </summary>
	IEnumerator OnFadeImage(Image targetImage, float targetOpacity, float fadingTime)
	{
		targetImage.enabled = true;

		float startOpacity = targetImage.color.a;
		float time = 0.0f;
		
		float current_opacity = startOpacity;
		// The loop ends once time reaches fadingTime and the clamped factor hits 1. A fadingTime
		// of 0 also yields a factor of 1, so the fade completes in one frame, and an image already
		// at the target skips the loop.
		while(current_opacity != targetOpacity)
		{
			time += Time.deltaTime;
			
			current_opacity = Mathf.Lerp(startOpacity, targetOpacity, Mathf.Clamp01(time / fadingTime));
			targetImage.color = new Color(1.0f, 1.0f, 1.0f, current_opacity);

			yield return null;
		}

		// An image faded fully out is disabled so that it no longer draws.
		if(targetOpacity == 0.0f)
			targetImage.enabled = false;
	}


	/// <summary>
	/// On resume, reconnects on socket 0 and refreshes game info and rankings as Start does; on
	/// pause, disconnects.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if(pauseStatus == false)
		{
			NetworkManager.instance.OpenSocket(0);
			NetworkManager.instance.OnGetGameInfo();
			NetworkManager.instance.OnGetRankings();
		}
		else
		{
			NetworkManager.instance.OnDisconnect();
		}
	}
}
