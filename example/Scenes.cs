// The engine's part of the example: the scenes and prefabs that the scripts look up by name, as the
// editor would hold them. Sprites and sound clips are blank placeholders.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Soomla.Profile;

public static class Scenes
{
    public static void Register()
    {
        // Each scene is built by its method when the engine loads it by name.
        Engine.RegisterScene("Preloader", BuildPreloader);
        Engine.RegisterScene("Menu", BuildMenu);
        // "Level0" + level gives Level01 through Level09, all built by the same BuildLevel.
        for (int level = 1; level <= 9; level++)
            Engine.RegisterScene("Level0" + level, BuildLevel);

        // Resources are registered under the paths the scripts load: AlertManager loads
        // "PopAlert", and SoundManager loads "Sounds/" followed by the clip name.
        Resources.Register("PopAlert", BuildPopAlert());
        GameObject chatMessage = New("ChatMessage", null, typeof(RectTransform), typeof(Text));
        ((RectTransform)chatMessage.transform).rect = new Rect(0, 0, 600, 40);
        New("RankImage", chatMessage, typeof(Image));
        Resources.Register("ChatMessage", chatMessage);
        Resources.Register("PopText", New("PopText", null, typeof(Text), typeof(PopText)));
        // Ten sprites, Ranks01_0 to Ranks01_9, are registered together as one array under a single
        // path.
        Resources.Register("Textures/Ranks01", Enumerable.Range(0, 10).Select(i => new Sprite { name = "Ranks01_" + i }).ToArray());
        foreach (string clip in new[] { "Click1", "Alert1", "Alert2", "VoiceOver", "MenuMusic" })
            Resources.Register("Sounds/" + clip, new AudioClip { name = clip });
    }

    /// <summary>
    /// Creates the object with the given components. SetParent with false keeps the child's local
    /// position, rotation and scale as they are. A null parent leaves the object at the scene root.
    /// </summary>
    private static GameObject New(string name, GameObject parent, params Type[] types)
    {
        GameObject go = new GameObject(name, types);
        if (parent != null)
            go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// Sets a local position with z at 0 and returns the same object so calls can be chained.
    /// </summary>
    private static GameObject At(GameObject go, float x, float y)
    {
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    private static void BuildPreloader()
    {
        // The address is set on the component right after it is created.
        New("NetworkManager", null, typeof(NetworkManager)).GetComponent<NetworkManager>().sServerAddress = "127.0.0.1";
        New("SoundManager", null, typeof(SoundManager));
        New("SocialManager", null, typeof(SocialManager));
        // The Preloader finds SoundManager and SocialManager by these exact names to keep them
        // across scene loads, so the names must stay in step.
        New("Preloader", null, typeof(Preloader));
    }

    private static void BuildMenu()
    {
        New("Menu", null, typeof(Menu));
        New("Main Camera", null, typeof(Camera), typeof(MenuCamera));
        New("AlertManager", null, typeof(AlertManager));

        // MenuInterface reads MenuPanel/StatsText and the other texts by path under its own
        // transform. The panel must stay a child of this object with these names.
        GameObject canvas = New("MenuCanvas", null, typeof(MenuInterface));
        GameObject panel = New("MenuPanel", canvas);
        foreach (string text in new[] { "StatsText", "MajorRankingsText", "MinorRankingsText", "PlayerLevelText" })
            New(text, panel, typeof(Text));
        // The panel starts inactive. GameObject.Find skips inactive objects, so its children are
        // reachable only through the transform.
        panel.SetActive(false);

        GameObject group = New("MenuGroup", null);
        New("Hints", group);
        New("BlueBackground", group, typeof(Image));
        New("RedBackground", group, typeof(Image));
        New("DemocracyEagle", group);
        New("FreedomStar", group);
        New("VsGroup", group);
        New("DemocracyPlayersText", New("DemocracyGroup", group), typeof(Text));
        New("FreedomPlayersText", New("FreedomGroup", group), typeof(Text));
        New("DvFLogo", group, typeof(Image));
        GameObject facebook = New("FacebookGroup", group);
        New("FacebookImage", facebook, typeof(Image));
        New("FacebookBalloon", facebook);
        GameObject twitter = New("TwitterGroup", group);
        New("TwitterImage", twitter, typeof(Image));
        New("TwitterBalloon", twitter);
        New("OpenMenuImage", New("OpenMenuGroup", group), typeof(Image));
        // Fixed local positions for the three targets under MenuGroup.
        At(New("FacebookTarget", group), 900, 360);
        At(New("TwitterTarget", group), 900, 470);
        At(New("OpenMenuTarget", group), -900, 470);
        New("ProgressStatusBackground", New("StatusBar", group), typeof(Image));
        GameObject duel = New("DuelMenu", group);
        foreach (string bar in new[] { "RandomDuelLeftBar", "RandomDuelRightBar", "FriendDuelLeftBar", "FriendDuelRightBar" })
            New(bar, duel, typeof(Image));
    }

    private static void BuildLevel()
    {
        // GameplayManager's Start uses NetworkManager.instance, so the NetworkManager built in
        // BuildPreloader must still exist when a level loads.
        New("GameplayManager", null, typeof(GameplayManager));
        // ChatStartTarget sits at x -1000 under ChatBar, which carries the ChatManager that
        // GameplayManager finds.
        At(New("ChatStartTarget", New("ChatBar", null, typeof(ChatManager))), -1000, 0);
        New("AlertManager", null, typeof(AlertManager));
        New("Main Camera", null, typeof(Camera));
    }

    private static GameObject BuildPopAlert()
    {
        // Program.Show reads MainGroup/MainText and ButtonGroup/ButtonText from this prefab, so
        // those paths must keep these names.
        GameObject alert = New("PopAlert", null, typeof(PopAlert));
        New("Fader", alert, typeof(Image));
        GameObject main = New("MainGroup", alert);
        New("MainText", main, typeof(Text));
        GameObject button = New("ButtonGroup", alert);
        New("ButtonText", button, typeof(Text));
        New("ButtonBackground", button, typeof(Image));
        // Each color group name is used twice: under MainGroup with an up and a down bar, and as
        // an empty child of ButtonGroup.
        foreach (string colors in new[] { "InfoColorGroup", "ErrorColorGroup" })
        {
            GameObject bars = New(colors, main);
            New("AlertUpBar", bars);
            New("AlertDownBar", bars);
            New(colors, button);
        }
        return alert;
    }
}
