/*
 * Pushes each rule to its edge through the GameTest helpers: malformed chat packets, ticker
 * limits, friend-name filtering, experience clamping, version matching, the request-resend loop,
 * connection loss and duel cancelling. Most replies come from FakeServer answer functions, some of
 * which count packets or answer only one kind in order to reach a given branch. The assertions
 * read the UI, PlayerPrefs and the packets each fake collected.
 */
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The rules, branches and error paths that the jobs rest on.
public class RuleTests : GameTest
{
    [Fact]
    public void ChatMessages_KeepTheFormatAndDropMalformedOnes()
    {
        using FakeServer level = new FakeServer(34333, Handshake);
        StartLevel(level);
        // A valid chat, one whose text holds extra colons, a non-numeric first field, a missing
        // field, and a zero first field that yields a guest line.
        foreach (string chat in new[] { "5;10:BOB:three", "5;10:BOB:five:x:y", "5;x:BOB:bad", "5;BOB:bad", "5;0:BOB:guest:2" })
            level.Send(chat);
        Run(0.5f);
        string[] texts = Chats().Select(t => t.text).ToArray();
        Assert.Contains("     <color=#808cb2>BOB</color>:  three<color=#b75f5e>  ///</color>", texts);
        // Colons after the third field stay part of the message text.
        Assert.Contains("     <color=#808cb2>BOB</color>:  five:x:y<color=#b75f5e>  ///</color>", texts);
        Assert.DoesNotContain(texts, t => t.Contains("bad"));
        // A zero first field gives only the text, with no name and with the rank icon disabled.
        Text guest = Chats().Single(t => t.text == "  guest<color=#b75f5e>  ///</color>");
        Assert.False(guest.gameObject.GetComponentInChildren<Image>().enabled);
    }

    [Fact]
    public void Ticker_CyclesTheInfoLinesAndDropsChatsPastTenTexts()
    {
        using FakeServer level = new FakeServer(34333, Handshake);
        StartLevel(level);
        string[] infos = { "  democracy victories: 7", "  freedom victories: 8", "  total games: 9" };
        // The three info lines carry Handshake's numbers 7, 8 and 9; ten seconds allows the ticker
        // to cycle through all of them.
        Assert.True(Run(10f, () => Chats().Count(t => infos.Any(t.text.StartsWith)) == 3));
        // The info lines must appear in the listed order.
        Assert.Equal(infos, Chats().Select(t => t.text.Split('<')[0]).Where(infos.Contains));
        for (int i = 0; i < 10; i++)
            level.Send("5;1:A:m" + i + ":1");
        Run(0.5f);
        // After ten more chats, the late one is not shown, while the tenth, m9, is.
        level.Send("5;1:A:late:1");
        Run(0.3f);
        Assert.Contains(Chats(), t => t.text.Contains("m9"));
        Assert.DoesNotContain(Chats(), t => t.text.Contains("late"));
    }

    /// <summary>
    /// Presses the friend duel button, then the Enter alert's button, and returns the keyboard that
    /// opens; First is used because an earlier too-short alert may still be up.
    /// </summary>
    private static TouchScreenKeyboard OpenFriendKeyboard()
    {
        Press("Menu", "OnFriendDuelButtonPressed");
        Run(0.5f);
        Alerts().First(a => AlertText(a).StartsWith("Enter")).ButtonPressed();
        Run(0.5f);
        return TouchScreenKeyboard.current;
    }

    [Fact]
    public void FriendName_IsTrimmedStrippedAndMustBeLongEnough()
    {
        StartMenu();
        TouchScreenKeyboard keyboard = OpenFriendKeyboard();
        keyboard.text = "abcdefghij";
        Run(0.1f);
        // Ten letters become ABCDEFGH: the text is uppercased and cut to eight characters.
        Assert.Equal("ABCDEFGH", keyboard.text);
        // Once the symbol is stripped, too few characters remain, so finishing raises the
        // too-short alert.
        keyboard.text = "a!b";
        Run(0.1f);
        keyboard.Finish();
        Run(0.1f);
        Assert.Contains("Friend player name is too short!", AlertTexts());
        Run(1f);
        keyboard = OpenFriendKeyboard();
        keyboard.text = "abcd";
        Run(0.1f);
        // Cancelling, even with a valid name, must start no wait, and the earlier too-short alert
        // appears only once.
        keyboard.Cancel();
        Run(0.1f);
        Assert.DoesNotContain(AlertTexts(), t => t.StartsWith("Waiting"));
        Assert.Single(AlertTexts(), "Friend player name is too short!");
    }

    [Fact]
    public void SocialBonus_IsOncePerNetworkAndExperienceStaysClamped()
    {
        Start();
        // Both values are set before the intro runs, so the menu reads them on start; 500000 is
        // clamped to 300000, which shows as level 50.
        PlayerPrefs.SetInt("player_experience", 500000);
        PlayerPrefs.SetInt("posted_to_facebook", 1);
        Run(3.3f);
        Assert.Equal(300000, GameplayManager.iPlayerExperience);
        Assert.Null(GameObject.Find("FacebookBalloon"));
        Press("Menu", "OnFacebookButtonPressed");
        // Facebook is already marked as posted, so its press gives no alert.
        Assert.Empty(Alerts());
        Assert.Equal("level 50", PanelText("PlayerLevelText"));
        Press("Menu", "OnTwitterButtonPressed");
        Assert.Single(Alerts());
        // Twitter still grants its alert, but the clamp keeps experience at 300000.
        Assert.Equal(300000, PlayerPrefs.GetInt("player_experience"));
    }

    [Fact]
    public void VersionCheck_PassesOnlyAnExactMatch()
    {
        // Each Server sits in its own using block, so the first is disposed before the second is
        // created.
        using (Server server = new Server(0, 1))
        {
            Start();
            Run(1f);
            // A server built with 0 gives the updating alert; with 1, no alert appears.
            Assert.Equal(new[] { "The game server is currently updating.\nIt may take several hours! Sorry!" }, AlertTexts());
        }
        using (Server server = new Server(1, 1))
        {
            Start();
            Run(1f);
            Assert.Empty(Alerts());
        }
    }

    [Fact]
    public void ResendLoop_EndsWhenTheLevelAdvances()
    {
        int requests = 0;
        using FakeServer lobby = new FakeServer(34333, p => p == "0;0" && ++requests == 3 ? "0;1;1" : null);
        StartMenu();
        Press("Menu", "OnDemocracyButtonPressed");
        Assert.True(Run(7f, () => Application.loadedLevelName == "Level01"));
        // Waiting 4.5 more seconds after the load proves that the level request is no longer
        // resent.
        Run(4.5f);
        Assert.Equal(3, lobby.Count("0;0"));
        // Nothing here answers "1;0", so it keeps being resent.
        Assert.True(lobby.Count("1;0") >= 2);
    }

    [Fact]
    public void LostConnection_InALevelReturnsToTheMenuWithTheShortIntro()
    {
        using FakeServer level = new FakeServer(34333, Handshake);
        StartLevel(level);
        // Handshake stays silent after the level handshake, so 17 seconds of game time reach the
        // lost-connection timeout.
        Fast(17f);
        Assert.Equal(new[] { "Connection to the game server lost!" }, AlertTexts());
        Alerts()[0].ButtonPressed();
        // Back in the menu after 1.3 seconds with the logo off and the groups in place, which
        // shows the short intro rather than the 3.3-second one.
        Run(1.3f);
        Assert.Equal("Menu", Application.loadedLevelName);
        Assert.False(Find<Image>("DvFLogo").enabled);
        Assert.Equal("(0.0, 120.0, 0.0)", Position("DemocracyGroup"));
    }

    [Fact]
    public void CancelDuel_StopsRequestingAndReturnsToTheLobbySocket()
    {
        using FakeServer lobby = new FakeServer(34333, p => null);
        using FakeServer duel = new FakeServer(34334, p => p == "0;0" ? "0;0;1" : null);
        StartMenu();
        Press("Menu", "OnRandomDuelButtonPressed");
        // For 2.5 seconds the client sends random-duel requests to port 34334; the alert's button
        // then cancels them.
        Run(2.5f);
        Alerts()[0].ButtonPressed();
        Run(0.7f);
        int requests = duel.received.Count(p => p.StartsWith("20;"));
        Assert.True(requests > 0);
        Assert.Empty(Alerts());
        Press("Menu", "OnDemocracyButtonPressed");
        // The next level request reaches the lobby port, and the duel fake's count of requests
        // stays where it was.
        Assert.True(Run(2.5f, () => lobby.Count("0;0") == 1));
        Assert.Equal(requests, duel.received.Count(p => p.StartsWith("20;")));
    }
}
