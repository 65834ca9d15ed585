/*
 * Drives the game's scenes frame by frame through the GameTest helpers and checks what one
 * player-facing flow leaves behind: the loaded level, UI texts and positions, PlayerPrefs values,
 * GameplayManager fields, and the packets a FakeServer collected. Each test starts the engine
 * itself, against either a GameServer Server built from two numbers or a FakeServer whose answer
 * function replies only to chosen packets. The using declarations free the ports when the test
 * ends, and GameTest.Dispose then disconnects the NetworkManager. Run waits in real time, with an
 * optional until predicate, so that replies from the receive thread can land; Fast advances game
 * time only.
 */
using System.IO;
using System.Linq;
using System.Net;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One test a job of the game, through its scripts as the example's scenes join them.
public class JobTests : GameTest
{
    [Fact]
    public void Start_PlaysTheFullIntroWigglesAndAsksTheLobby()
    {
        using Server server = new Server(1, 1);
        Start();
        // After 3.5 seconds of frames the intro's pop text must exist; the further 0.8 seconds let
        // the Menu level finish loading and clear its first-time flag.
        Run(3.5f);
        Assert.Equal("Choose your side!", Find<Text>("PopText(Clone)").text);
        Run(0.8f);
        Assert.Equal("Menu", Application.loadedLevelName);
        Assert.False(Menu.bFirstTime);
        // Positions compare as one-decimal Vector3 strings, so any change to the menu layout or
        // its tween end points breaks these exact strings.
        Assert.Equal("(0.0, 120.0, 0.0)", Position("DemocracyGroup"));
        Assert.Equal("(604.0, -82.0, 400.0)", Position("FreedomStar"));
        Assert.Equal("(900.0, 360.0, 0.0)", Position("FacebookGroup"));
        Assert.Equal("(0.0, -350.0, 0.0)", Position("StatusBar"));
        Assert.False(Find<Image>("DvFLogo").enabled);
        // The wiggle is seen only as a camera x off zero at this moment of the run.
        Assert.NotEqual(0f, Camera.main.transform.position.x);
        // Zero takes the plural form; compare "1 player" in the next test.
        Assert.Equal("0 players", Text("DemocracyPlayersText"));
    }

    [Fact]
    public void LobbyInfo_ShowsSideCountsAndStats()
    {
        using FakeServer lobby = new FakeServer(34333, p => p == "10;0" ? "10;1;1;3;5;6;2;7;8" : null);
        Start();
        // Run returns true once the reply has been applied; if it times out after two seconds, the
        // test fails here.
        Assert.True(Run(2f, () => Text("FreedomPlayersText") != ""));
        Assert.Equal("1 player", Text("DemocracyPlayersText"));
        Assert.Equal("3 players", Text("FreedomPlayersText"));
        Assert.Equal("democracy victories: 5\nfreedom victories: 6\nlevel: 2\ngames: 7\nduels: 8", PanelText("StatsText"));
    }

    [Fact]
    public void Rankings_ShowMajorAndMinor()
    {
        using FakeServer lobby = new FakeServer(34333, p => p == "11" ? "11;12;5;ANNA,12,BOB,3,-,0,-,0,CAT,5,-,0,-,0,-,0" : null);
        Start();
        Assert.True(Run(2f, () => PanelText("MinorRankingsText") != ""));
        Assert.Equal("war rankings, highest 12\n1. ANNA 12\n2. BOB 3\n3. - 0\n4. - 0", PanelText("MajorRankingsText"));
        Assert.StartsWith("duel rankings, highest 5\n1. CAT 5\n", PanelText("MinorRankingsText"));
    }

    [Fact]
    public void PickSide_LoadsTheLevelAndGetsInGame()
    {
        StartMenu();
        Press("Menu", "OnDemocracyButtonPressed");
        // The team is stored on the press itself, before any frame runs.
        Assert.Equal(1, PlayerPrefs.GetInt("team"));
        Run(1f);
        Assert.Equal("(-800.0, 120.0, 0.0)", Position("DemocracyGroup"));
        // The server comes up only after the first level request was refused.
        Run(0.8f);
        using Server server = new Server(1, 1);
        // Level01 can load only from a request sent after the Server was created, so this also
        // depends on the client sending the level request again.
        Assert.True(Run(3f, () => Application.loadedLevelName == "Level01"));
        // A turn above zero shows that a game state packet has reached GameplayManager.
        Assert.True(Run(5f, () => GameplayManager.instance.iTurn > 0));
    }

    [Fact]
    public void InGameState_ReachesGameplayManagerAndTheTicker()
    {
        using FakeServer level = new FakeServer(34333, Handshake);
        StartLevel(level);
        // Traced: turn 2, 9 seconds, points 4 and 5, winner 0; the environment splits on slashes
        // into 1,2,3,4 and 5,6,7,8, the map digits 0120 as four cells, and 1,2; then moderator 7
        // and tank orders 3 and 4.
        level.Send("3;2;9;4;5;0;1,2,3,4/5,6,7,8/0120/1,2;7;3;4");
        // The seven comma-separated numbers become iVotes, and ANNA in the last field the best
        // vote name.
        level.Send("4;2;0,1,0,0,0,0,0;12,ANNA,1");
        Run(0.3f);
        GameplayManager game = GameplayManager.instance;
        Assert.Equal(new[] { 2, 9, 4, 5, 0, 7 }, new[] { game.iTurn, game.iSecondsLeft, game.iDemocracyPoints, game.iFreedomPoints, game.iWinner, game.iModerator });
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 0, 1, 2, 0, 1, 2, 3, 4 }, game.iWorldBuild.Concat(game.iEnemyPieces).Concat(game.iMap).Concat(game.iOnTheWay).Concat(game.iTankOrders));
        Assert.Equal(new[] { 0, 1, 0, 0, 0, 0, 0 }, game.iVotes);
        Assert.Equal("ANNA", game.sBestVoteName);
        // The map length follows the digit count: four cells before, 120 now.
        level.Send("3;3;9;4;5;0;1,2,3,4/5,6,7,8/" + new string('1', 120) + "/1,2;7;3;4");
        Assert.True(Run(1f, () => game.iMap.Length == 120));
        // Packets that wait while the client is busy keep their order: the later turn stays.
        lock (NetworkManager.instance)
        {
            // The environment field is empty in both; only the turn is checked.
            level.Send("3;4;9;4;5;0;;7;3;4");
            level.Send("3;5;9;4;5;0;;7;3;4");
            // Sleeping while the lock is held gives both datagrams time to reach the client before
            // any further frame runs.
            System.Threading.Thread.Sleep(100);
        }
        // The later packet's turn, 5, must be the one that stays.
        Assert.True(Run(1f, () => game.iTurn == 5));
        // The ticker builds this line from the 7 in Handshake's lobby answer.
        Assert.True(Run(4f, () => Chats().Any(t => t.text.StartsWith("  democracy victories: 7"))));
    }

    [Fact]
    public void ChatTicker_ShowsAChatWithRankIconAndTeamColour()
    {
        using FakeServer level = new FakeServer(34333, Handshake);
        StartLevel(level);
        // The body is colon-separated: a number, the name, the text and a trailing number; with 23
        // and 2 the name gets colour #c75654 and the icon sprite Ranks01_4.
        level.Send("5;23:ANNA:hello:2");
        Run(0.2f);
        Text chat = Chats().Single(t => t.text.Contains("hello"));
        Assert.Equal("     <color=#c75654>ANNA</color>:  hello<color=#b75f5e>  ///</color>", chat.text);
        Assert.Equal("Ranks01_4", chat.gameObject.GetComponentInChildren<Image>().overrideSprite.name);
    }

    [Fact]
    public void SendingInGame_ReachesTheServer()
    {
        using FakeServer level = new FakeServer(34333, Handshake);
        StartLevel(level);
        NetworkManager.instance.OnSendOrder(1, 2, 3, 4, 5);
        NetworkManager.instance.OnSendEnvironment(2, "1,2,3,4/5,6,7,8/0120/1,2");
        NetworkManager.instance.OnChangeName("ANNA");
        NetworkManager.instance.OnChat(1, 4, "ANNA", "hi");
        NetworkManager.instance.OnResetLevel(2);
        Run(0.3f);
        // The packets must arrive in call order; each of the first four carries 5 right after its
        // code, the same number Handshake returns in its answer to "1;0".
        Assert.Equal(new[] { "3;5;1;2;3;4;5", "4;5;2;1,2,3,4/5,6,7,8/0120/1,2", "9;5;ANNA", "5;5;1;4;ANNA:hi", "19;2" }, level.received.TakeLast(5));
        Assert.Equal("ANNA", PlayerPrefs.GetString("player_name"));
    }

    [Fact]
    public void RandomDuel_WaitsPairsAndLoadsTheDuel()
    {
        using Server server = new Server(1, 1);
        using FakeServer other = new FakeServer(0, p => null) { client = new IPEndPoint(IPAddress.Loopback, 34334) };
        // Because other has not received a packet yet, its Send goes to the endpoint set in its
        // initializer, port 34334.
        StartMenu();
        Press("Menu", "OnRandomDuelButtonPressed");
        Run(0.5f);
        Assert.Equal(new[] { "Waiting for player..." }, AlertTexts());
        other.Send("20;other;;");
        Assert.True(Run(5f, () => Application.loadedLevelName == "Level01"));
        // other's single received packet holds the opposite team in its fourth field: 3 minus the
        // team maps 1 to 2 and 2 to 1.
        Assert.Equal(3 - PlayerPrefs.GetInt("team"), int.Parse(other.received.Single().Split(';')[3]));
        Assert.Equal(1, GameplayManager.iDuel);
        Assert.True(Run(5f, () => GameplayManager.instance.iTurn > 0));
    }

    [Fact]
    public void FriendDuel_TakesTheNameFromTheKeyboardAndPairsWithThatPlayer()
    {
        using Server server = new Server(1, 1);
        using FakeServer friend = new FakeServer(0, p => null) { client = new IPEndPoint(IPAddress.Loopback, 34334) };
        StartMenu();
        Press("Menu", "OnFriendDuelButtonPressed");
        Run(0.5f);
        Assert.Equal(new[] { "Enter your friend's player name" }, AlertTexts());
        Alerts()[0].ButtonPressed();
        Run(0.5f);
        // Setting the text and then running a frame lets the menu rewrite it: "bob-1" ends as
        // BOB1, uppercased with the hyphen dropped.
        TouchScreenKeyboard.current.text = "bob-1";
        Run(0.1f);
        TouchScreenKeyboard.current.Finish();
        Run(0.1f);
        Assert.Contains("Waiting for BOB1...", AlertTexts());
        Assert.Equal("BOB1", PlayerPrefs.GetString("last_friend_player_name"));
        // The third field names the friend, matching the name the client is waiting for.
        friend.Send("20;other;BOB1;");
        Assert.True(Run(5f, () => Application.loadedLevelName == "Level01"));
        Assert.True(GameplayManager.bFriendDuel);
    }

    [Fact]
    public void SocialShare_GrantsTheBonusOncePerNetwork()
    {
        StartMenu();
        Press("Menu", "OnFacebookButtonPressed");
        Assert.Null(GameObject.Find("FacebookBalloon"));
        Assert.Equal(new[] { "Thanks! You've received 500 <color=#96f363>EXP</color>!" }, AlertTexts());
        // 620 is the experience held before the press plus the 500 bonus; at 620 the panel shows
        // level 2.
        Assert.Equal(620, PlayerPrefs.GetInt("player_experience"));
        Assert.Equal(new[] { 1, 0 }, new[] { PlayerPrefs.GetInt("posted_to_facebook"), PlayerPrefs.GetInt("posted_to_twitter") });
        Assert.Equal("level 2", PanelText("PlayerLevelText"));
        Run(0.3f);
        // The second press adds neither an alert nor experience: the one alert left is the first.
        Press("Menu", "OnFacebookButtonPressed");
        Assert.Single(Alerts());
        Assert.Equal(620, GameplayManager.iPlayerExperience);
    }

    [Fact]
    public void SideMenu_OpensAndClosingBringsTheSideUiBack()
    {
        StartMenu();
        Press("Menu", "OpenMenuStatusButtonPressed");
        Assert.NotNull(GameObject.Find("MenuPanel"));
        Run(0.5f);
        // The status bar sits 50 units lower while the side menu is open and returns to -350 after
        // closing.
        Assert.Equal("(0.0, -400.0, 0.0)", Position("StatusBar"));
        Press("MenuCanvas", "OnCloseMenuButtonPressed");
        Assert.Null(GameObject.Find("MenuPanel"));
        Run(1f);
        Assert.Equal("(0.0, -350.0, 0.0)", Position("StatusBar"));
        Assert.Equal("(-900.0, 470.0, 0.0)", Position("OpenMenuGroup"));
    }

    [Fact]
    public void Alerts_ShowTheirColoursAndTheButtonCallsTheReceiver()
    {
        StartMenu();
        AlertManager.instance.PopAlert("Info", 0);
        // The type argument picks the colour group: 0 hides the error colours, 1 hides the info
        // ones, and the button text defaults to OK when none is given.
        AlertManager.instance.PopAlert("Error", "NEXT", 1, "Menu", "OnFriendDuelPlayerName");
        PopAlert info = Alerts()[0], error = Alerts()[1];
        Assert.False(info.transform.Find("MainGroup/ErrorColorGroup").gameObject.activeSelf);
        Assert.Equal("OK", info.transform.Find("ButtonGroup/ButtonText").GetComponent<Text>().text);
        Assert.False(error.transform.Find("MainGroup/InfoColorGroup").gameObject.activeSelf);
        Assert.Equal("NEXT", error.transform.Find("ButtonGroup/ButtonText").GetComponent<Text>().text);
        TouchScreenKeyboard before = TouchScreenKeyboard.current;
        // The error alert's button sends OnFriendDuelPlayerName to Menu, which shows as a new
        // keyboard becoming current.
        error.ButtonPressed();
        Run(0.35f);
        Assert.NotSame(before, TouchScreenKeyboard.current);
        Run(0.3f);
        Assert.Equal(new[] { "Info" }, AlertTexts());
    }

    [Fact]
    public void VersionCheck_OutdatedOpensTheStore()
    {
        using Server server = new Server(2, 1);
        TextWriter console = System.Console.Out;
        StringWriter output = new StringWriter();
        System.Console.SetOut(output);
        Start();
        Run(1f);
        PlayerPrefs.SetInt("platform", 1);
        Assert.Equal(new[] { "Your game version is not up to date!" }, AlertTexts());
        Alerts()[0].ButtonPressed();
        Run(0.4f);
        // The console is restored before asserting, so a failed assertion does not leave later
        // tests writing into this StringWriter.
        System.Console.SetOut(console);
        Assert.Contains("OpenURL market://", output.ToString());
    }

    [Fact]
    public void ConnectionTimeout_AlertsAndTheMenuRecovers()
    {
        using FakeServer silent = new FakeServer(34333, p => null);
        Start();
        // The connect timeout counts game time, so 17 seconds of fast frames reach it without
        // waiting in real time.
        Fast(17f);
        Assert.Equal(new[] { "Could not connect to the game server!" }, AlertTexts());
        Alerts()[0].ButtonPressed();
        Run(0.4f);
        Press("Menu", "OnDemocracyButtonPressed");
        // After the alert is dismissed, the menu must send the level request again.
        Assert.True(Run(2f, () => silent.Count("0;0") == 1));
    }

    [Fact]
    public void PauseAndResume_ReconnectsAndAsksAgain()
    {
        using FakeServer lobby = new FakeServer(34333, p => null);
        Start();
        Run(0.5f);
        Engine.Pause(true);
        Engine.Pause(false);
        // Each lobby request is sent once at start and once more after resuming.
        Assert.True(Run(1f, () => lobby.Count("10;0") == 2 && lobby.Count("11") == 2));
    }
}
