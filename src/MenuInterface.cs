/*
 * Fills the menu panel's texts with stats, rankings and the player's level, and opens and closes
 * the panel. Start caches the panel and its four Text children by path under this object. The
 * other methods use only those cached references, so they need Start to have run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuInterface : MonoBehaviour {

	private GameObject hMenuPanel;
	private Text hStatsText;
	private Text hMajorRankingsText;
	private Text hMinorRankingsText;
	private Text hPlayerLevelText;

	// The panel starts closed, so its children are found through the transform
	void Start () {
		hMenuPanel = transform.Find ("MenuPanel").gameObject;
		hStatsText = transform.Find ("MenuPanel/StatsText").GetComponent<Text> ();
		hMajorRankingsText = transform.Find ("MenuPanel/MajorRankingsText").GetComponent<Text> ();
		hMinorRankingsText = transform.Find ("MenuPanel/MinorRankingsText").GetComponent<Text> ();
		hPlayerLevelText = transform.Find ("MenuPanel/PlayerLevelText").GetComponent<Text> ();
	}

	void OnOpenMenuButtonPressed () {
		hMenuPanel.SetActive (true);
	}

	// The panel's close button; the menu brings the side UI back
	public void OnCloseMenuButtonPressed () {
		hMenuPanel.SetActive (false);
		// Needs an active object named "Menu" with a Menu component at the moment the button is
		// pressed.
		GameObject.Find ("Menu").GetComponent<Menu> ().CloseMenuButtonPressed ();
	}

	public void SetStats (int democracy_victories, int freedom_victories, int level, int games, int duels) {
		hStatsText.text = "democracy victories: " + democracy_victories + "\nfreedom victories: " + freedom_victories
			+ "\nlevel: " + level + "\ngames: " + games + "\nduels: " + duels;
	}

	// Major rankings are the best war players, minor rankings the best duel players
	public void SetRankings (int major_highest, int minor_highest, string[,] major_rankings, string[,] minor_rankings) {
		hMajorRankingsText.text = GetRankingsText ("war", major_highest, major_rankings);
		hMinorRankingsText.text = GetRankingsText ("duel", minor_highest, minor_rankings);
	}

	/// <summary>
	/// Each row prints column 0 and column 1 after its 1-based place. For example, highest 12 with
	/// rows {"x","12"} and {"y","9"} gives "war rankings, highest 12", then "1. x 12", then "2. y
	/// 9". A zero-row array gives only the title line.
	/// </summary>
	private string GetRankingsText (string title, int highest, string[,] rankings) {
		string text = title + " rankings, highest " + highest;
		for (int i = 0; i < rankings.GetLength (0); i++) {
			text += "\n" + (i + 1) + ". " + rankings[i, 0] + " " + rankings[i, 1];
		}
		return text;
	}

	void OnRefreshPlayerData (int level) {
		hPlayerLevelText.text = "level " + level;
	}
}
