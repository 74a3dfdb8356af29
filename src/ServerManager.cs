/*
 * Connects the game's UI and gameplay code to the server through a SocketIOComponent. Outgoing
 * calls build JSONObject payloads and Emit them by event name. Start registers one handler per
 * incoming event name, so replies such as login, game start, opponent moves, lobby counts, notes
 * and rematch answers are passed on to PlayerManager, GameManager and the screens. Other code
 * reaches it through the static instance and listens through the static Action events, which are
 * fired with ActionsManager.RunAction. A running clock is kept in time, and every date string read
 * or written here is a DateTime.ToBinary value written as a decimal long.
 */
using System;
using System.Globalization;
using SocketIO;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class ServerManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it is null until this component has awoken; SocketIOComponent checks it for
    /// null before reporting ping failures and disconnects.
    /// </summary>
    public static ServerManager instance;

    public static Action OnSocketLogin;
    public static Action OnSocketDisconnected;
    public static Action OnGetPlayerInfoRequestSent;

    public static Action<string> OnNameAvailableConfirm;

    /// <summary>
    /// Set by Connected and cleared by Disconnected; it guards Disconnected so the disconnect work
    /// runs once per connection.
    /// </summary>
    public bool isConnected;
    public bool isLogged;

    public bool inLobby;
    public bool inRoom;
    
    /// <summary>
    /// Arms the lost-connection popup; ConnectionMessage clears it after showing the popup, so one
    /// drop shows at most one popup.
    /// </summary>
    public bool showConnectionMessage;

    private bool firstConfData = true;

    public SocketIOComponent socket;

    private bool isOpen = false;

    /// <summary>
    /// Seconds counted from GetDefaultTime: it is replaced by the timeStr sent with serverData and
    /// then grows by unscaled frame time, so it keeps running while Time.timeScale is 0.
    /// </summary>
    public double time;

    /// <summary>
    /// True between StartExternalAction and the next unpause, so FinishedWatchingAd is emitted at
    /// most once per WatchingAd.
    /// </summary>
    private bool actionStarted = false;

    public void Awake()
    {
        instance = this;
    }

    public void Start()
    {
        // Each key is the event name that arrives before the '|' in a server frame; "open" is
        // raised by the socket itself on the first frame of a connection, which makes Connected
        // start the guest login.
        socket.On("open", Connected);
        socket.On("message", Message);
        socket.On("error", Error);
        socket.On("close", Disconnected);
        socket.On("serverData", LoadServerData);
        socket.On("login", Login);
        socket.On("gameAction", ReceiveGameAction);
        socket.On("gameStarted", GameStarted);
        socket.On("opponentLeft", OpponentLeft);
        socket.On("ranking", Ranking);
        socket.On("note", Note);
        socket.On("playerInfo", GotPlayerInfo);
        socket.On("lobbyData", LobbyData);
        socket.On("rematchDecision", RematchDecision);
        socket.On("giveUserFreeChips", GiveUserFreeChipsResponse);
        socket.On("changeNicknameResponse", ChangeNicknameIfAvailableResponse);

        // Starting an in-app purchase is treated like watching an ad: the server is told
        // WatchingAd, and returning from pause sends FinishedWatchingAd.
        ApplicationPauseWatcher.RegisterOnAppUnPause(FinishExternalAction);
        IAPButton.OnPurchaseStartedCB += (_) => StartExternalAction();
    }

    void Update()
    {
        time += Time.unscaledDeltaTime;
    }


    public TimeSpan GetTimeDifference(string oldDateString)
    {
        return GetTimeDifference(GetDateTimeFromString(oldDateString));
    }

    public TimeSpan GetTimeDifference(DateTime oldDate)
    {
        return GetCurrentDateTime().Subtract(oldDate);
    }

    /// <summary>
    /// Reverses GetCurrentStringDateTime: the string must hold a decimal long produced by
    /// DateTime.ToBinary, and Convert.ToInt64 throws a FormatException for non-numeric text.
    /// </summary>
    public static DateTime GetDateTimeFromString(string dateString)
    {
        long binaryDate = Convert.ToInt64(dateString);
        return DateTime.FromBinary(binaryDate);
    }

    public DateTime GetCurrentDateTime()
    {
        // For example, time = 90 gives the fixed base from GetDefaultTime moved forward by 1
        // minute 30 seconds.
        return GetDefaultTime().AddSeconds(time);
    }

    public string GetCurrentStringDateTime()
    {
        return GetCurrentDateTime().ToBinary().ToString();
    }

    private DateTime GetDefaultTime()
    {
        return new DateTime(1970, 1, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    }

    public string GetDefaultStringDateTime()
    {
        return GetDefaultTime().ToBinary().ToString();
    }

    public void LoginGuest()
    {
        // Only emits when the last ping reported internet; otherwise the lost-connection path runs
        // instead. The device identifier is sent as both udid and uniqueId.
        if (socket.connectedToInternet)
        {
            showConnectionMessage = true;
            JSONObject playerData = new JSONObject();
            playerData.AddField("name", GetRandomPlayerName());
            playerData.AddField("udid", SystemInfo.deviceUniqueIdentifier);
            playerData.AddField("uniqueId", SystemInfo.deviceUniqueIdentifier);
            playerData.AddField("deviceModel", SystemInfo.deviceModel);
            playerData.AddField("version", Application.version);

            socket.Emit("LoginGuest", playerData);
        }
        else
        {
            ConnectionLost();
        }
    }

    /// <summary>
    /// Works like LoginGuest, with a fresh random name, but emits ResetGuest and leaves out udid.
    /// </summary>
    public void ResetGuest()
    {
        if (socket.connectedToInternet)
        {
            showConnectionMessage = true;
            JSONObject playerData = new JSONObject();
            playerData.AddField("name", GetRandomPlayerName());
            playerData.AddField("uniqueId", SystemInfo.deviceUniqueIdentifier);
            playerData.AddField("deviceModel", SystemInfo.deviceModel);
            playerData.AddField("version", Application.version);

            socket.Emit("ResetGuest", playerData);
        }
        else
        {
            ConnectionLost();
        }
    }

    public void UpdatePlayerData(JSONObject playerData)
    {
        socket.Emit("UpdatePlayer", playerData);
    }

    public void EnterLobby(GameType gameType, Bid bid)
    {
        Debug.Log("EnterLobby " + gameType + " " + bid);

        JSONObject jsonObject = new JSONObject();
        jsonObject.AddField("id", bid.id);
        jsonObject.AddField("currencyType", bid.currencyType.ToString());
        jsonObject.AddField("type", gameType.ToString());
        jsonObject.AddField("entry", bid.entry);
        jsonObject.AddField("win", bid.win);
        jsonObject.AddField("bonusPoints", bid.bonusPoints);
        jsonObject.AddField("pointsToWin", bid.pointsToWin);
        socket.Emit("EnterLobby", jsonObject);
    }

    public void LeaveLobby()
    {
        socket.Emit("LeaveLobby");
    }

    /// <summary>
    /// The time field is added to the caller's own actionData before it is nested under "action".
    /// Both scores are read from GameManager's two hands, so GameManager.instance and both hands
    /// must be set when this is called.
    /// </summary>
    public void SendGameAction(JSONObject actionData, bool actionEndsGame = false)
    {
        JSONObject jsonObject = new JSONObject();

        // Invariant culture keeps the decimal separator a '.' whatever the device locale, matching
        // how LoadServerData parses timeStr.
        actionData.AddField("time", time.ToString(CultureInfo.InvariantCulture));
        jsonObject.AddField("action", actionData);
        if (actionEndsGame)
        {
            jsonObject.AddField("actionEndsGame", true);
        }
        jsonObject.AddField("myScore", GameManager.instance.thisPlayerHand.playerOfThisHand.GetScore());
        jsonObject.AddField("opponentScore", GameManager.instance.otherPlayerHand.playerOfThisHand.GetScore());

        Debug.Log("SendGameAction: " + jsonObject);

        socket.Emit("SendGameAction", jsonObject);
    }

    /// <summary>
    /// The reply arrives later as playerInfo and is shown by GotPlayerInfo;
    /// OnGetPlayerInfoRequestSent fires right after sending, not when the reply arrives.
    /// </summary>
    public void GetPlayerInfo(string playerId)
    {
        JSONObject jsonObject = new JSONObject();
        jsonObject.AddField("id", playerId);
        socket.Emit("GetPlayerInfo", jsonObject);
        
        ActionsManager.RunAction(OnGetPlayerInfoRequestSent);
    }

    public void ChangeNicknameIfAvailable(string nickname)
    {
        JSONObject jsonObject = new JSONObject();
        jsonObject.AddField("name", nickname);
        socket.Emit("ChangeNicknameIfAvailable", jsonObject);
    }

    void ChangeNicknameIfAvailableResponse(SocketIOEvent e)
    {
        Debug.Log("ChangeNicknameIfAvailableResponse: " + e.data);

        string nickname = e.data["name"].str;
        // When the name is available, listeners receive it through OnNameAvailableConfirm; when it
        // is not, only a popup is shown.
        bool available = e.data["available"].b;

        if (available)
        {
            ActionsManager.RunAction(OnNameAvailableConfirm, nickname);
        }
        else
        {
            PopupMessage.instance.Show("The nickname " + nickname + " is already in use.", "Okay");
        }
    }

    public void StartExternalAction()
    {
        socket.Emit("WatchingAd");
        actionStarted = true;
    }

    public void FinishExternalAction()
    {
        if (actionStarted)
        {
            socket.Emit("FinishedWatchingAd");
            actionStarted = false;
        }
    }

    void ReceiveGameAction(SocketIOEvent e)
    {
        Debug.Log("GameAction: " + e.data);
        GameManager.instance.HandleGameActionData (e.data ["action"]);
    }

    public void LeaveGame()
    {
        socket.Emit("LeaveGame");
    }

    public void SendRematchDecision(bool decision)
    {
        JSONObject jsonObject = new JSONObject();
        jsonObject.AddField("rematch", decision);

        socket.Emit("RematchDecision", jsonObject);
    }

    public void SendTransaction(int amount, string type)
    {
        JSONObject jsonObject = new JSONObject();
        jsonObject.AddField("playerId", PlayerManager.instance.playerId);
        jsonObject.AddField("amount", amount.ToString());
        jsonObject.AddField("type", type);
        jsonObject.AddField("time", time.ToString(CultureInfo.InvariantCulture));

        socket.Emit("SendTransaction", jsonObject);
    }

    public void GetRanking()
    {
        // Ranking and stats requests are dropped without notice until Login has set isLogged.
        if(isLogged) socket.Emit("GetRanking");
    }

    public void GetStats()
    {
        if (isLogged) socket.Emit("GetStats");
    }

    void Disconnected(SocketIOEvent e)
    {
        Disconnected();
        Debug.Log("Reason: " + e.name + " " + e.data);
    }

    /// <summary>
    /// Both the close event and SocketIOComponent's read-loop timeout end up here. The isConnected
    /// guard makes OnSocketDisconnected and the popup run once, and only Connected sets isConnected
    /// again on the next open.
    /// </summary>
    public void Disconnected()
    {
        if (isConnected)
        {
            inLobby = false;
            isConnected = false;
            isLogged = false;

            ActionsManager.RunAction(OnSocketDisconnected);
            ConnectionMessage();

            Debug.Log("Socket disconnected");
        }
    }

    public void Logout()
    {
        socket.Emit("Logout");
    }

    public void PreventTimeout()
    {
        // A pingTimeout of 1000000 seconds means SocketIOComponent.Update effectively never counts
        // another ping timeout or starts another ping.
        socket.pingTimeout = 1000000;
        socket.Emit("PreventTimeout");
    }

    public void PingFailed()
    {
        Debug.LogWarning("Ping failed");
    }

    void LoadServerData(SocketIOEvent e)
    {
        firstConfData = false;
        Debug.Log("LoadServerData: " + e.data);
        // Throws if timeStr is absent or is not a plain number in invariant format.
        time = Double.Parse (e.data["timeStr"].str, CultureInfo.InvariantCulture);
    }

    void Login(SocketIOEvent e)
    {
        Debug.Log("Login: " + e.data);
        PlayerManager.instance.SetPlayer(e.data);
        // isLogged must be set before GetRanking is called, because GetRanking does nothing while
        // the flag is false.
        isLogged = true;

        GetRanking();

        ActionsManager.RunAction(OnSocketLogin);
        // Notes delivered inside the login payload go through the same ProcessNote path as later
        // note events.
        CheckAndProcessNotes(e.data ["notes"]);
    }


    void CheckAndProcessNotes(JSONObject notes)
    {
        if (notes != null)
        {
            for (int i = 0; i < notes.Count; i++)
            {
                ProcessNote(notes[i]);
            }
        }
    }

    void Note(SocketIOEvent e)
    {
        ProcessNote(e.data["note"]);
    }

    /// <summary>
    /// A note is a JSON array: index 0 holds the id as a string, index 1 the NoteType number, and
    /// index 2 onward holds numbers for that type. Handled notes are sent back with DeleteNote. A
    /// type missing from the switch is never deleted, and a FreeChips note is deleted only when its
    /// Claim button is pressed.
    /// </summary>
    public void ProcessNote(JSONObject note)
    {
        Debug.Log("Notka " + note.ToString());
        int noteId = int.Parse(note[0].str);
        NoteType type = (NoteType)note[1].n;

        switch (type)
        {
            case NoteType.SeasonReward:
                {
                    Debug.Log("Koniec sezonu przyznaj rewardy");
                    int goldReward = note[2].n;
                    int weeklyReward = note[3].n;
                    int monthlyReward = note[4].n;

                    SeasonRewardScreen.instance.ShowRewardScreen(goldReward, weeklyReward, monthlyReward);
                    DeleteNote(note);
                    break;
                }
            case NoteType.SeasonReset:
                {
                    Debug.Log("Reset starów");

                    DeleteNote(note);
                    break;
                }
            case NoteType.Penalty:
                {
                    Debug.Log("Kara za leave");

                    PlayerManager.instance.LoseGame();
                    DeleteNote(note);
                    break;
                }
            case NoteType.FreeChips:
                {
                    Debug.Log("Free chips");

                    int amount = note[2].n;
                    // The confirm button position is read before Show is called; that position and
                    // the amount are captured for the Claim callback.
                    Transform claimBtnPos = PopupMessage.instance.GetConfirmButtonPosition();

                    PopupMessage.instance.Show("You receive " + amount + " free chips \n from Northwind Cardhouse :)", "Claim", () =>
                    {
                        PlayerManager.instance.AddAdminFreeChips(amount, claimBtnPos);
                        DeleteNote(note);
                    });
                    break;
                }
            default:
                {
                    break;
                }
        }
    }

    public void DeleteNote(JSONObject note)
    {
        JSONObject jsonObject = new JSONObject();
        // The whole note array is sent back along with the player id, not just the note id.
        jsonObject.AddField("note", note);
        jsonObject.AddField("playerId", PlayerManager.instance.playerId);

        socket.Emit("DeleteNote", jsonObject);
    }

    void RematchDecision(SocketIOEvent e)
    {
        if (e.data["rematch"].b)
        {
            MatchEndScreen.instance.RematchAccepted();
        }
        else
        {
            MatchEndScreen.instance.RematchDeclined();
        }
    }

    public void GiveUserFreeChips(string userDeviceId, int amount)
    {
        JSONObject jsonObject = new JSONObject();
        jsonObject.AddField("deviceId", userDeviceId);
        jsonObject.AddField("amount", amount);

        socket.Emit("GiveUserFreeChips", jsonObject);
    }

    void GameStarted(SocketIOEvent e)
    {
        // This client moves first when the firstPlayer field equals its own player id.
        bool firstPlayer = e.data["firstPlayer"].str == PlayerManager.instance.playerId;

        Debug.Log("GameStarted: " + e.data + " myId: " + PlayerManager.instance.playerId + " " + firstPlayer);

        string id = e.data["id"].str;
        // Parses the characters from index 18 to the end as hexadecimal. For example, a
        // 24-character id yields the value of its last six hex digits. An id of 18 characters or
        // fewer throws, and so does non-hex text in that part.
        int gameId = int.Parse(id.Substring(18), NumberStyles.AllowHexSpecifier);

        // Enum names are matched case-insensitively, so "classic" and "Classic" both give
        // GameType.Classic; an unknown name throws.
        GameType gameType = (GameType)Enum.Parse (typeof(GameType), e.data ["bid"] ["type"].str, true);
        int bonusPoints = e.data["bid"]["bonusPoints"].n;
        int pointsToWin = e.data["bid"]["pointsToWin"].n;
        CurrencyType currencyType = (CurrencyType)Enum.Parse(typeof(CurrencyType), e.data["bid"]["currencyType"].str, true);

        Bid bid = new Bid(e.data["bid"]["id"].n, gameType, currencyType, e.data["bid"]["entry"].n, e.data["bid"]["win"].n, bonusPoints, pointsToWin);
        GameData gameData = new GameData(gameId, e.data["opponentId"].str, e.data["opponentName"].str, e.data["opponentAvatar"].n, e.data["opponentLevel"].n, firstPlayer, e.data["bot"].b);

        GameManager.instance.StartNewGame(gameType, bid, gameData);
    }

    void OpponentLeft(SocketIOEvent e)
    {
        Debug.Log("OpponentLeft: " + e.data);

        bool withTimeout = e.data["timeout"].b;
        float gameLength = e.data["gameLength"].f;

        GameManager.instance.FinishGameByOpponentDisconnect(gameLength);
    }

    void GotPlayerInfo(SocketIOEvent e)
    {
        Debug.Log("GotPlayerInfo: " + e.data);
        PlayerInfo playerInfo = new PlayerInfo(e.data);
        PlayerInfoPopup.instance.ShowPlayer(playerInfo);
    }

    void LobbyData(SocketIOEvent e)
    {
        Debug.Log("LobbyData: " + e.data);
        
        // There are ten fixed slots, so each key of playersByBid must parse to an integer from 0
        // to 9. For example, {"2":5} sets slot 2 to 5 and leaves the other slots at 0; ccu is
        // passed on separately as the total.
        int[] playersByBid = new int[10];

        int playersCount = e.data["ccu"].n;

        for (int i = 0; i < e.data["playersByBid"].Count; i++)
        {
            playersByBid[int.Parse(e.data["playersByBid"].keys[i])] = e.data["playersByBid"][i].n;
        }

        MainMenuScreen.instance.RefreshPlayersRoomInfo(playersByBid, playersCount);
    }

    void Connected(SocketIOEvent e)
    {
        // Re-arms the popup on every successful open, so a later drop shows it again.
        isConnected = true;
        showConnectionMessage = true;

        LoginGuest();

        Debug.Log("Socket connected: " + e.name + " " + e.data);
    }

    string GetRandomPlayerName()
    {
        return "RummyPlayer" + Randomizer.GetRandomNumber(0, 9999);
    }

    void Ranking(SocketIOEvent e)
    {
        Debug.Log("Ranking: " + e.data);
        RankingScreen.instance.RefreshRanking(e.data);
    }

    void Message(SocketIOEvent e)
    {
        Debug.Log("[SocketIO] Message: " + e.data["m"].str);
    }

    void GiveUserFreeChipsResponse(SocketIOEvent e)
    {
        Debug.Log("GiveUserFreeChipsResponse: " + e.data);

        // The server signals success with result equal to 1; any other value is reported as an
        // unknown device id.
        if(e.data["result"].n == 1)
        {
            PopupMessage.instance.Show("GiveUserFreeChips Successful", "Okay");
        }
        else
        {
            PopupMessage.instance.Show("GiveUserFreeChips error: no user with this deviceId", "Okay");
        }
    }

    void ConnectionMessage()
    {
        // Shows the lost-connection popup at most once until Connected, LoginGuest or ResetGuest
        // sets showConnectionMessage true again.
        if (showConnectionMessage)
        {
            showConnectionMessage = false;
            ConnectionLost();
        }
    }

    void Error(SocketIOEvent e)
    {
        Debug.Log("[SocketIO] Error: " + e.name + " " + e.data);
        ConnectionMessage();
    }

    void ConnectionLost()
    {
        Debug.Log("ConnectionLost");
        // The popup is suppressed while the start screen or the main menu is active.
        if (!StartScreen.instance.gameObject.activeSelf && !MainMenuScreen.instance.gameObject.activeSelf)
        {
            PopupMessage.instance.Show("Sorry, You lost your internet connection", "Okay");
        }
    }

    public void TestWinGame()
    {
        PlayerManager.instance.SendActionToServer(GameAction.ReportRoundWinner, Randomizer.GetRandomNumber(0, 3), false, string.Empty);
    }

    //Admin stuff
    public void EndSeason()
    {
        // These admin calls emit bare event names with no payload, and Start registers no reply
        // handler for any of them.
        socket.Emit("EndSeason");
    }

    public void CalculateRanking()
    {
        socket.Emit("CalculateRanking");
    }

    public void DeleteBots()
    {
        socket.Emit("DeleteBots");
    }

    public void GenerateRankingUsers()
    {
        socket.Emit("GenerateRankingUsers");
    }

    public void DeleteGeneratedUsers()
    {
        socket.Emit("DeleteGeneratedUsers");
    }




    public void KillServer()
    {
        Debug.Log("Panic btn");
        socket.KillServer();
    }

    public void TestEnterLobby()
    {
        EnterLobby(GameType.Classic, new Bid(0, GameType.Classic, CurrencyType.Chips, 1, 2, 3, 4));
    }

    public void TestSendGameAction()
    {
        JSONObject jsonObject = new JSONObject();
        jsonObject.AddField("test", Randomizer.GetRandomNumber(0, 1000));
        jsonObject.AddField("test2", Randomizer.GetRandomNumber(0, 1000));
        SendGameAction(jsonObject, false);
    }

    public void TestGiveUserFreeChips(GameObject obj)
    {
        InputField[] inputFields = obj.GetComponentsInChildren<InputField>();
        int amount = 0;
        // The first InputField under obj holds the device id and the second holds the amount; a
        // non-numeric amount stays 0, because TryParse writes 0 when it fails.
        int.TryParse(inputFields[1].text, out amount);

        GiveUserFreeChips(inputFields[0].text, amount);
    }

    public void TestSendTransaction()
    {
        SendTransaction(Randomizer.GetRandomNumber(-1000, 1000), "Test");
    }

    public void TestUpdatePlayer()
    {
        JSONObject playerData = new JSONObject();
        playerData.AddField("test", Randomizer.GetRandomNumber(0, 1000));
        playerData.AddField("test2", Randomizer.GetRandomNumber(0, 1000));
        UpdatePlayerData(playerData);
    }
}
