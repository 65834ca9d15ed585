/*
 * Holds a level's state as replies arrive and passes chat and stats on to the scene's ChatManager.
 * Start records the instance, finds the ChatManager, then asks the NetworkManager to connect to
 * the level, fetch game info and fetch rankings. The setters called afterwards only overwrite
 * fields, and most build fresh arrays. The static duel, friend-duel and experience values outlive
 * scenes, and the Preloader sets the experience.
 */
using UnityEngine;

public class GameplayManager : MonoBehaviour {

	/// <summary>
	/// These fields are static, so they keep their values across scene loads.
	/// </summary>
	public static int iDuel;
	public static bool bFriendDuel;
	public static int iPlayerExperience;

	private static GameplayManager _instance;
	public static GameplayManager instance {
		get {
			return _instance;
		}
	}

	private ChatManager hChatManager;

	// LEVEL STATE, as the server hands it
	public int[] iWorldBuild;
	public int[] iEnemyPieces;
	public int[] iMap;
	public int[] iOnTheWay;
	public int iTurn;
	public int iSecondsLeft;
	public int iDemocracyPoints;
	public int iFreedomPoints;
	public int iWinner;
	public int iModerator;
	public int[] iTankOrders;
	public int iVotesTurn;
	public int[] iVotes;
	public int iBestVoteRank;
	public string sBestVoteName;
	public int iBestVoteOrder;
	public int iLevelNumber;
	public int iMajorHighest;
	public int iMinorHighest;
	public string[,] sMajorRankings;
	public string[,] sMinorRankings;

	void Start () {
		_instance = this;
		// Found once here. If the scene has no ChatManager, OnReceiveChat and SetStats throw
		// NullReferenceException.
		hChatManager = GameObject.FindObjectOfType<ChatManager> ();

		NetworkManager.instance.OnConnectToLevel ();
		NetworkManager.instance.OnGetGameInfo ();
		NetworkManager.instance.OnGetRankings ();
	}

	public int GetTeam () {
		return PlayerPrefs.GetInt ("team");
	}

	// The player's level from the experience, by the menu's formula
	public int GetPlayerRank () {
		// The division is integer division and happens before Sqrt. For example, 1000 / 120 = 8,
		// √8 ≈ 2.83, and Floor gives 2. The clamp keeps the result in 1..50, and an experience of
		// 300000 gives √2500 = 50.
		return (int)Mathf.Clamp (Mathf.Floor (Mathf.Sqrt (iPlayerExperience / 120)), 1.0f, 50.0f);
	}

	public void OnSetLevel (int world_1, int world_2, int world_3, int world_4, int enemy_1, int enemy_2, int enemy_3, int enemy_4, int[] map, int on_the_way_1, int on_the_way_2) {
		iWorldBuild = new int[] { world_1, world_2, world_3, world_4 };
		iEnemyPieces = new int[] { enemy_1, enemy_2, enemy_3, enemy_4 };
		// The map array is stored by reference, whereas the other arrays are built fresh here.
		iMap = map;
		iOnTheWay = new int[] { on_the_way_1, on_the_way_2 };
	}

	public void OnSetTurn (int turn, int seconds_left, int democracy_points, int freedom_points, int winner) {
		iTurn = turn;
		iSecondsLeft = seconds_left;
		iDemocracyPoints = democracy_points;
		iFreedomPoints = freedom_points;
		iWinner = winner;
	}

	public void OnSetModerator (int moderator) {
		iModerator = moderator;
	}

	public void OnTankOrders (int order_1, int order_2) {
		iTankOrders = new int[] { order_1, order_2 };
	}

	public void OnRefreshVotes (int turn, int vote_0, int vote_1, int vote_2, int vote_3, int vote_4, int vote_5, int vote_6) {
		iVotesTurn = turn;
		iVotes = new int[] { vote_0, vote_1, vote_2, vote_3, vote_4, vote_5, vote_6 };
	}

	public void OnBestVote (int rank, string player_name, int order) {
		iBestVoteRank = rank;
		sBestVoteName = player_name;
		iBestVoteOrder = order;
	}

	public void OnReceiveChat (string message) {
		hChatManager.OnReceiveChat (message);
	}

	// The chat ticker's info lines
	public void SetStats (int democracy_victories, int freedom_victories, int level, int games) {
		// Forwards the static iDuel along with the victories and games.
		hChatManager.SetStats (iDuel, democracy_victories, freedom_victories, games);
	}

	public void OnSetLevelNumber (int level) {
		iLevelNumber = level;
	}

	public void SetRankings (int major_highest, int minor_highest, string[,] major_rankings, string[,] minor_rankings) {
		iMajorHighest = major_highest;
		iMinorHighest = minor_highest;
		sMajorRankings = major_rankings;
		sMinorRankings = minor_rankings;
	}

	// Lost connection or a version mismatch in a level: back to the menu
	void OnGameDisconnected () {
		// The NetworkManager is told before the Menu load, which destroys this scene's objects,
		// this one among them.
		NetworkManager.instance.OnDisconnect ();
		Application.LoadLevel ("Menu");
	}
}
