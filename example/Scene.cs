// The scene that the engine's editor would hold: the GameObjects and components that the scripts
// expect, with their inspector fields set. Tap stands in for the player's taps.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using AppAdvisory.Ads;
using SocketIO;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public static class Scene
{
    /// <summary>
    /// Inspector fields are set after AddComponent returns, so each Awake, which runs inside
    /// AddComponent while its object is active, sees them unset. They are in place by Start, which
    /// the first frame sends.
    /// </summary>
    public static void Load()
    {
        GameObject server = new GameObject("ServerManager");
        SocketIOComponent socket = server.AddComponent<SocketIOComponent>();
        // The game server's address is a setting; without it the code's own address stays.
        socket.url = Environment.GetEnvironmentVariable("SERVER_URL") ?? socket.url;
        socket.status = AddText(server, "PingStatus");
        server.AddComponent<ServerManager>().socket = socket;

        GameObject ads = new GameObject("Ads");
        ads.AddComponent<AdsManager>();
        ads.AddComponent<AdManager>();

        new GameObject("ApplicationPauseWatcher").AddComponent<ApplicationPauseWatcher>();
        new GameObject("PlayerManager").AddComponent<PlayerManager>();

        GameObject game = new GameObject("GameManager");
        GameManager gameManager = game.AddComponent<GameManager>();
        gameManager.opponentNameText = AddText(game, "OpponentName");
        GameObject panel = Child(game, "EmoticonsPanel");
        EmoticonsPanel emoticons = gameManager.emoticonsPanel = panel.AddComponent<EmoticonsPanel>();
        emoticons.sprites = new Sprite[4];
        // One button is made per sprite, in index order. EmoticonsPanel.Start pairs the i-th
        // Emoticon under the panel with sprites[i], so an extra button would index past the array.
        for (int i = 0; i < emoticons.sprites.Length; i++)
        {
            emoticons.sprites[i] = new Sprite("Emoticon" + i);
            GameObject button = Child(panel, "Emoticon" + i);
            button.AddComponent<Image>();
            button.AddComponent<Button>();
            button.AddComponent<Emoticon>();
        }
        // These two images carry no Emoticon, so they don't shift the indices that the buttons
        // above take.
        emoticons.playerEmoticon = Child(panel, "PlayerEmoticon").AddComponent<Image>();
        emoticons.opponentEmoticon = Child(panel, "OpponentEmoticon").AddComponent<Image>();

        new GameObject("StartScreen").AddComponent<StartScreen>();
        GameObject o = new GameObject("MainMenuScreen");
        MainMenuScreen mainMenu = o.AddComponent<MainMenuScreen>();
        // RefreshPlayersRoomInfo fills one text per entry, so the server's per-bid counts must
        // hold at least three numbers.
        mainMenu.roomPlayersTexts = new[] { AddText(o, "Room0"), AddText(o, "Room1"), AddText(o, "Room2") };
        mainMenu.onlinePlayersText = AddText(o, "OnlinePlayers");

        o = new GameObject("RankingScreen");
        o.AddComponent<RankingScreen>().rankingText = AddText(o, "Ranking");

        o = new GameObject("PlayerInfoPopup");
        PlayerInfoPopup playerInfo = o.AddComponent<PlayerInfoPopup>();
        playerInfo.nameText = AddText(o, "PlayerName");
        playerInfo.levelText = AddText(o, "PlayerLevel");

        o = new GameObject("SeasonRewardScreen");
        SeasonRewardScreen reward = o.AddComponent<SeasonRewardScreen>();
        reward.goldRewardText = AddText(o, "GoldReward");
        reward.weeklyRewardText = AddText(o, "WeeklyReward");
        reward.monthlyRewardText = AddText(o, "MonthlyReward");

        o = new GameObject("MatchEndScreen");
        MatchEndScreen matchEnd = o.AddComponent<MatchEndScreen>();
        matchEnd.resultText = AddText(o, "MatchResult");
        matchEnd.gameLengthText = AddText(o, "GameLength");
        matchEnd.rematchText = AddText(o, "Rematch");

        o = new GameObject("PopupMessage");
        PopupMessage popup = o.AddComponent<PopupMessage>();
        popup.messageText = AddText(o, "PopupText");
        GameObject confirm = Child(o, "PopupConfirm");
        popup.confirmButton = confirm.AddComponent<Button>();
        popup.buttonText = AddText(confirm, "PopupButtonText");
        // Wiring the listener here lets the line "PopupConfirm click" reach Confirm through the
        // Button.
        popup.confirmButton.onClick.AddListener(popup.Confirm);

        o = new GameObject("AdminPanel");
        // Filled from the console with "DeviceId = <text>" or "Amount = <text>"; Tap finds these
        // by object name.
        Child(o, "DeviceId").AddComponent<InputField>();
        Child(o, "Amount").AddComponent<InputField>();

        o = new GameObject("IAPButton");
        o.AddComponent<Button>();
        // IAPButton hooks its purchase onto this object's Button in Start, so "IAPButton click"
        // starts a purchase of "chips".
        o.AddComponent<IAPButton>().productId = "chips";

        new GameObject("TestMode").AddComponent<TestMode>();
    }

    /// <summary>
    /// Only the WWWTest object is made, so none of the game's managers or screens exist in this
    /// mode.
    /// </summary>
    public static void LoadPing()
    {
        new GameObject("WWWTest").AddComponent<WWWTest>();
    }

    /// <summary>
    /// "&lt;object&gt; &lt;method&gt; [argument]", "&lt;object&gt; click", "&lt;object&gt; = &lt;text&gt;", "pause" or "resume".
    /// </summary>
    public static void Tap(string line)
    {
        // The line splits into at most three parts, so the third keeps its spaces: "DeviceId = a
        // b" gives DeviceId, = and "a b". A typed call therefore passes zero or one argument.
        string[] words = line.Trim().Split(' ', 3);
        GameObject target = GameObject.Find(words[0]);
        if (words[0] == "pause" || words[0] == "resume")
        {
            // Every behaviour gets OnApplicationPause(true) or (false); resuming runs
            // ApplicationPauseWatcher's callbacks.
            Engine.Broadcast("OnApplicationPause", words[0] == "pause");
        }
        else if (target == null || words.Length < 2)
        {
            Debug.Log("No such object or nothing to do: " + line);
        }
        else if (words[1] == "click")
        {
            // Tap runs inside an action posted by Program, so an object without a Button throws
            // here and Engine.Run only logs it.
            target.GetComponent<Button>().onClick.Invoke();
        }
        else if (words[1] == "=")
        {
            target.GetComponent<InputField>().text = words.Length > 2 ? words[2] : "";
        }
        else
        {
            Call(target, words[1], words.Skip(2).ToArray());
        }
    }

    /// <summary>
    /// Tries the components in the order they were added and calls the first public method whose
    /// name and parameter count match; private messages such as Start can't be reached this way.
    /// </summary>
    static void Call(GameObject target, string name, string[] args)
    {
        foreach (Component component in target.components)
        {
            MethodInfo method = component.GetType().GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
            if (method != null)
            {
                object[] values = args.Select((a, i) => Convert(a, method.GetParameters()[i].ParameterType)).ToArray();
                Engine.Run(() => method.Invoke(component, values));
                return;
            }
        }
        Debug.Log("No method " + name + " with " + args.Length + " argument(s) on " + target.name);
    }

    /// <summary>
    /// For example, "EmoticonsPanel ShowOpponentEmoticon 2" turns "2" into the int 2. The invariant
    /// culture makes "1.5" parse as 1.5 whatever the machine's locale.
    /// </summary>
    static object Convert(string value, Type type)
    {
        if (type == typeof(GameObject)) return GameObject.Find(value);
        if (type == typeof(Transform)) return GameObject.Find(value).transform;
        return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Parenting through the Transform makes the child count in GetComponentsInChildren and follow
    /// its parent's active state.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    static Text AddText(GameObject parent, string name)
    {
        return Child(parent, name).AddComponent<Text>();
    }
}
