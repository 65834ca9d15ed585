/*
 * Runs a scrolling chat ticker in which each message becomes an instantiated UI text that Update
 * slides right every frame and destroys once it passes x 1000. OnReceiveChat queues raw network
 * strings, and Update parses one per frame before handing it to OnChat, which builds, styles and
 * positions the text. Whenever the newest text's trailing edge clears ChatStartTarget, the next
 * stat line from sInfos is added, so the line never runs empty. Movement and stat feeding begin
 * half a second after Start, via StartChat.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ChatManager : MonoBehaviour {

	
	/// <summary>
	/// Set only by StartChat; until then texts stay still and no stat lines are added.
	/// </summary>
	private bool bWorking;
	private List<RectTransform> ChatTexts;
	private List<string> sReceivedChats;
	private int iTeam;
	/// <summary>
	/// Holds three rotating stat lines that SetStats rewrites and iInfoIterator cycles through as
	/// 0, 1, 2.
	/// </summary>
	private string[] sInfos;
	private int iInfoIterator;

	private Transform ChatStartTarget;
	
	private Sprite[] RankSprites;
	
	private void Start () {
		
		ChatTexts = new List<RectTransform>();
		sReceivedChats = new List<string>();
		ChatStartTarget = transform.FindChild ("ChatStartTarget");
		
		iTeam = PlayerPrefs.GetInt ("team");
		
		RankSprites = Resources.LoadAll<Sprite>("Textures/Ranks01");
		
		sInfos = new string[3];
		sInfos[0] = "democracy victories: 0";
		sInfos[1] = "freedom victories: 0";
		sInfos[2] = "games played: 0";
		iInfoIterator = 0;
		
		OnChat ("welcome to democracy vs freedom!");
		
		StartCoroutine ("StartChat");
	}

	/// <summary>
	/// A duel of 0 shows team totals and 1 shows a personal record; any other value leaves the
	/// lines unchanged.
	/// </summary>
	public void SetStats (int duel, int val_1, int val_2, int games) {
		
		if (duel == 0) {
			
			sInfos[0] = "democracy victories: " + val_1;
			sInfos[1] = "freedom victories: " + val_2;
			sInfos[2] = "total games: " + games;
			
		} else if (duel == 1) {
			sInfos[0] = "your wins: " + val_1;
			sInfos[1] = "your losses: " + val_2;
			sInfos[2] = "total games: " + games;
		}
		
	}
	
	// Update is called once per frame
	private void Update () {
		if (bWorking) {
			
			RectTransform DestroyText = null;
			
			foreach (RectTransform ChatText in ChatTexts) {
				
				Vector3 pos = ChatText.localPosition;
				
				// The trailing edge is x minus 0.4762 of the width, and the text moves at 100
				// units per second until that edge passes 1000.
				if (ChatText.localPosition.x - ChatText.rect.width * 0.4762f < 1000f) {
					
					pos.x += Time.deltaTime * 100f;
					ChatText.localPosition = pos;
					
				} else {
					
					// Only the last text found past the limit is removed this frame, and any
					// others go on later frames.
					DestroyText = ChatText;
				}
			}
			
			if (DestroyText != null) {
				
				ChatTexts.Remove (DestroyText);
				Destroy (DestroyText.gameObject);
			}
			
			if (ChatTexts.Count > 0) {
				RectTransform last = ChatTexts[ChatTexts.Count-1];
				Vector3 last_pos = last.localPosition;
				last_pos.x = last.localPosition.x - last.rect.width * 0.4762f;

				// Example: with the start at x 0 and the last text at x 60 with width 100, the
				// edge is 12.38, which is past 0, so a stat line follows.
				if (last_pos.x > ChatStartTarget.localPosition.x) {
					
					OnChat (sInfos[iInfoIterator]);
					iInfoIterator = (iInfoIterator + 1) % 3;
				}
			}
		}
		
		if (sReceivedChats.Count > 0) {
			
			string message = sReceivedChats[0];
			sReceivedChats.RemoveAt (0);
			
			string[] split = message.Split(':');
			
			int team;
			int player_rank;
			// Example: "12:bob:hi:there:2" gives five parts, and the number at the end sets team
			// 2, so text_parts is 2 and the text is "hi:there".
			int text_parts = split.Length - 2;
			
			// Accepted format is rank:name:text with an optional last team field, and the text keeps
			// its own colons: a last part that is no number belongs to the text, with the local team.
			// Fewer than three parts or an unparsable rank drops the message.
			if (split.Length > 3 && int.TryParse (split[split.Length - 1], out team)) {
				text_parts--;
			} else {
				team = iTeam;
			}
			
			if (split.Length >= 3 && int.TryParse (split[0], out player_rank)) {
				
				OnChat (player_rank, split[1], string.Join (":", split, 2, text_parts), team);
			}
		}
	}
	
	public void OnChat (string text)
	{
		OnChat (0, string.Empty, text, iTeam);
	}
	
	public void OnReceiveChat (string message) {
		
		// Messages that arrive while 10 or more texts are shown are dropped, not delayed.
		if (ChatTexts.Count < 10) {
			sReceivedChats.Add(message);
		}
	}
	
	public void OnChat (int player_rank, string player_name, string text, int team)
	{
		GameObject ChatText = (GameObject)Instantiate (Resources.Load ("ChatMessage", typeof (GameObject)));
		float micro_pos = 0f;
		
		// A rank of 0 or below is shown without a name or rank image.
		if (player_rank > 0) {
			
			if (team == 1) {
				player_name = "<color=#808cb2>" + player_name + "</color>";
			} else if (team == 2) {
				player_name = "<color=#c75654>" + player_name + "</color>";
			}
			
			text = "     " + player_name + ":  " + text;
			micro_pos = -5f;
			
			// Every 5 rank points advance one sprite, so rank 23 gives floor(4.6) = 4; the cap of
			// 9 needs at least ten sprites in RankSprites.
			int rank = (int)Mathf.Clamp (Mathf.Floor (player_rank / 5f), 0f, 9f);
			// player has a rank image
			ChatText.GetComponentInChildren <Image>().overrideSprite = RankSprites [rank];
		} else {
			
			text = "  " + text;
			
			// guest has no rank image
			ChatText.GetComponentInChildren <Image>().enabled = false;
		}
		
		string flag = string.Empty;
		
		// The flag follows the local iTeam, not the message's team argument.
		if (iTeam == 1) {
			flag = "<color=#b75f5e>  ///</color>";
		} else if (iTeam == 2) {
			flag = "<color=#ffd93f>  ///</color>";
		}
		
		ChatText.GetComponent <Text> ().text = text + flag;
		// attach chat text to chat background
		RectTransform chat_ref = ChatText.GetComponent <RectTransform>();
		chat_ref.SetParent (gameObject.transform, false);
		
		// move text to last position
		chat_ref.localPosition = ChatStartTarget.localPosition;
		
		if (ChatTexts.Count > 0) {
			RectTransform last = ChatTexts[ChatTexts.Count-1];
			Vector3 last_pos = last.localPosition;
			last_pos.x = last.localPosition.x - last.rect.width * 0.4762f;
			
			// If the previous text hasn't cleared the start yet, the new one sits at its trailing
			// edge, offset by micro_pos, so texts queue without overlapping.
			if (last_pos.x < ChatStartTarget.localPosition.x) {
				
				last_pos.x += micro_pos;
				chat_ref.localPosition = last_pos;
			}
		}
		
		ChatTexts.Add (chat_ref);
	}
	
	private IEnumerator StartChat () {
		
		yield return new WaitForSeconds (0.5f);
		
		bWorking = true;
	}
	
}
