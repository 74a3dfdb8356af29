using System;
using System.Globalization;
using UnityEngine;
using Xunit;

public class ServerManagerTests
{
    const string Id = "0123456789abcdef01234567";
    /// <summary>
    /// The game id ends in dc031, which GameStartGivesTheBidAndOpponent expects as gameId 0xdc031.
    /// firstPlayer is Id.
    /// </summary>
    const string Game = "gameStarted|{\"id\":\"5c8a1d5b0190b214360dc031\",\"firstPlayer\":\"" + Id + "\",\"bid\":{\"id\":1,\"type\":\"Classic\",\"currencyType\":\"Chips\",\"entry\":10,\"win\":18,\"bonusPoints\":2,\"pointsToWin\":5},\"opponentId\":\"o\",\"opponentName\":\"Bob\",\"opponentAvatar\":3,\"opponentLevel\":4,\"bot\":true}";

    static ServerManager Server { get { return ServerManager.instance; } }

    static void Login(Session s, string notes = "[]")
    {
        s.Send("login|{\"id\":\"" + Id + "\",\"name\":\"N\",\"chips\":100,\"notes\":" + notes + "}", () => PlayerManager.instance.playerId == Id);
    }

    [Fact]
    public void ConnectsAndLogsInAsGuest()
    {
        using Session s = new Session();
        string login = s.Wait("LoginGuest|");
        // The guest name is RummyPlayer followed by digits, and uniqueId is this device's
        // identifier.
        Assert.Matches("\"name\":\"RummyPlayer\\d+\".*\"uniqueId\":\"" + SystemInfo.deviceUniqueIdentifier + "\"", login);
        string[] received = s.server.received.ToArray();
        // GetRanking must come after the LoginGuest message. If it never arrives, FindIndex gives
        // -1 and the check fails.
        Assert.True(Array.FindIndex(received, m => m == "GetRanking") > Array.IndexOf(received, login));
        Assert.True(Server.isLogged);
        Assert.InRange(Server.time - (DateTime.UtcNow - new DateTime(1970, 1, 1, 1, 0, 0, DateTimeKind.Utc)).TotalSeconds, -5, 5);
        Assert.False(Session.Shown("StartScreen"));
        Assert.True(Session.Shown("MainMenuScreen"));
        Login(s);
    }

    [Fact]
    public void ServerClock()
    {
        using Session s = new Session();
        s.Send("serverData|{\"timeStr\":\"100\"}", () => Server.time < 1000);
        // This is the base of 01:00:00 plus the 100 seconds just sent, and the current server time
        // may be at most 2 seconds past it.
        DateTime start = new DateTime(1970, 1, 1, 1, 1, 40, DateTimeKind.Utc);
        Assert.InRange((Server.GetCurrentDateTime() - start).TotalSeconds, 0, 2);
        // A time string taken now is within half a second of the current time, and it parses back
        // to about the same moment.
        Assert.InRange(Server.GetTimeDifference(Server.GetCurrentStringDateTime()).TotalSeconds, 0, 0.5);
        Assert.InRange((ServerManager.GetDateTimeFromString(Server.GetCurrentStringDateTime()) - start).TotalSeconds, 0, 2);

        // A device whose locale writes a decimal comma reads and sends the server's decimal point.
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            // A parse under de-DE rules that took the point as a thousands separator would give
            // 2005 and fail the bound of 1000.
            s.Send("serverData|{\"timeStr\":\"200.5\"}", () => Server.time > 200 && Server.time < 1000);
            s.Tap("ServerManager TestSendTransaction");
            Assert.Matches("\"time\":\"20\\d\\.\\d+\"", s.Wait("SendTransaction|"));
        }
        finally
        {
            // Restoring the culture keeps German rules from reaching later tests that run on this
            // thread.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void LobbyShowsPlayersByRoom()
    {
        using Session s = new Session();
        s.Tap("ServerManager TestEnterLobby");
        Assert.Equal("EnterLobby|{\"id\":0,\"currencyType\":\"Chips\",\"type\":\"Classic\",\"entry\":1,\"win\":2,\"bonusPoints\":3,\"pointsToWin\":4}", s.Wait("EnterLobby|"));
        // Bids 0 and 2 show their counts. Bid 1 is absent from playersByBid, so Room1 must show 0.
        s.Send("lobbyData|{\"ccu\":7,\"playersByBid\":{\"0\":3,\"2\":1}}", () => Session.Text("OnlinePlayers") == "7 online");
        Assert.Equal(("3", "0", "1"), (Session.Text("Room0"), Session.Text("Room1"), Session.Text("Room2")));
        s.Tap("ServerManager LeaveLobby");
        s.Wait("LeaveLobby");
    }

    [Fact]
    public void GameStartGivesTheBidAndOpponent()
    {
        using Session s = new Session();
        Login(s);
        s.Send(Game, () => GameManager.instance.gameData != null);
        Bid bid = GameManager.instance.bid;
        GameData game = GameManager.instance.gameData;
        Assert.Equal((1, GameType.Classic, CurrencyType.Chips, 10, 18, 2, 5), (bid.id, bid.gameType, bid.currencyType, bid.entry, bid.win, bid.bonusPoints, bid.pointsToWin));
        // gameId keeps only the trailing dc031 of the id string. firstPlayer is true because the
        // game's firstPlayer equals the logged-in Id.
        Assert.Equal((0xdc031, "o", "Bob", 3, 4, true, true), (game.gameId, game.opponentId, game.opponentName, game.opponentAvatar, game.opponentLevel, game.firstPlayer, game.bot));
        Assert.Equal("Bob", Session.Text("OpponentName"));
        Assert.False(Session.Shown("MainMenuScreen"));
        // Once firstPlayer no longer names Id, the same message must turn firstPlayer false.
        s.Send(Game.Replace(Id, "another"), () => !GameManager.instance.gameData.firstPlayer);
    }

    [Fact]
    public void GameActionsCarryTheScores()
    {
        using Session s = new Session();
        s.Tap("ServerManager TestSendGameAction");
        Assert.Matches("^SendGameAction\\|{\"action\":{\"test\":\\d+,\"test2\":\\d+,\"time\":\"[\\d.]+\"},\"myScore\":0,\"opponentScore\":0}$", s.Wait("SendGameAction|"));
        // The expected scores after each value add up across the loop: 0 gives the opponent a
        // point, 1 gives the player one, and 2 gives neither.
        string[] scores = { "\"myScore\":0,\"opponentScore\":1}", "\"myScore\":1,\"opponentScore\":1}", "\"myScore\":1,\"opponentScore\":1}" };
        for (int value = 0; value < 3; value++)
        {
            // Clearing what the server received leaves only this round's SendGameAction to match.
            s.server.received.Clear();
            s.Send("gameAction|{\"action\":{\"type\":\"ReportRoundWinner\",\"value\":" + value + "}}", () => s.Log.Contains("\"value\":" + value + "}}"));
            s.Tap("ServerManager TestWinGame");
            Assert.Matches("\"type\":\"ReportRoundWinner\",\"value\":\\d,\"data\":\"\",\"time\":\"[\\d.]+\"}," + scores[value], s.Wait("SendGameAction|"));
        }
    }

    [Fact]
    public void OpponentLeftShowsTheWin()
    {
        using Session s = new Session();
        // A timeout leave counts as a win, and the game length is shown as sent.
        s.Send("opponentLeft|{\"timeout\":true,\"gameLength\":42.5}", () => Session.Shown("MatchEndScreen"));
        Assert.Equal(("You win", "42.5"), (Session.Text("MatchResult"), Session.Text("GameLength")));
    }

    [Fact]
    public void RematchDecisions()
    {
        using Session s = new Session();
        s.Tap("ServerManager SendRematchDecision true");
        Assert.Equal("RematchDecision|{\"rematch\":true}", s.Wait("RematchDecision|"));
        s.Send("rematchDecision|{\"rematch\":true}", () => Session.Text("Rematch") == "Rematch accepted");
        s.Send("rematchDecision|{\"rematch\":false}", () => Session.Text("Rematch") == "Rematch declined");
    }

    [Fact]
    public void PlayerInfoShowsThePopup()
    {
        using Session s = new Session();
        s.Tap("ServerManager GetPlayerInfo p1");
        Assert.Equal("GetPlayerInfo|{\"id\":\"p1\"}", s.Wait("GetPlayerInfo|"));
        s.Send("playerInfo|{\"name\":\"Ann\",\"level\":7}", () => Session.Shown("PlayerInfoPopup"));
        Assert.Equal(("Ann", "7"), (Session.Text("PlayerName"), Session.Text("PlayerLevel")));
    }

    [Fact]
    public void NicknameIsTakenOnlyWhenAvailable()
    {
        using Session s = new Session();
        s.Tap("ServerManager ChangeNicknameIfAvailable A|\"1\"");
        // The name is percent-encoded, with | as %7C and " as %22, so it contains neither the
        // message separator nor a quote that would end the JSON string.
        Assert.Equal("ChangeNicknameIfAvailable|{\"name\":\"A%7C%221%22\"}", s.Wait("ChangeNicknameIfAvailable|"));
        s.Send("changeNicknameResponse|{\"name\":\"A%7C%221%22\",\"available\":false}", () => Session.Shown("PopupMessage"));
        // The popup shows the name decoded back, and an unavailable name sends no UpdatePlayer.
        Assert.Equal("The nickname A|\"1\" is already in use.", Session.Text("PopupText"));
        Assert.Equal(0, s.Count("UpdatePlayer"));
        s.Send("changeNicknameResponse|{\"name\":\"Ann\",\"available\":true}", () => PlayerManager.instance.playerName == "Ann");
        Assert.Equal("UpdatePlayer|{\"name\":\"Ann\"}", s.Wait("UpdatePlayer|"));
    }

    [Fact]
    public void RankingAndStatsOnlyWhenLoggedIn()
    {
        using Session s = new Session(login: false);
        s.Tap("ServerManager GetStats");
        // GetRanking follows the guest login, so waiting for it shows that the earlier tap, made
        // before login, sent no GetStats.
        s.Wait("GetRanking");
        Assert.Equal(0, s.Count("GetStats"));
        s.Tap("ServerManager GetStats");
        s.Wait("GetStats");
        s.Send("ranking|[{\"name\":\"A\",\"points\":9},{\"name\":\"B\",\"points\":5}]", () => Session.Text("Ranking") != null);
        // Entries are numbered from 1 in the order received, one per line, with the name followed
        // by the points.
        Assert.Equal("1. A 9\n2. B 5", Session.Text("Ranking"));
    }

    [Fact]
    public void LoginNotesAreProcessedAndDeleted()
    {
        using Session s = new Session();
        // The first note carries the three season rewards shown below, and the second adds one
        // lost game. Each note is deleted by sending it back whole together with the player id.
        Login(s, "[[\"1\",0,10,20,30],[\"2\",1],[\"3\",2]]");
        s.Until(() => s.Count("DeleteNote|") == 3);
        Assert.Equal("DeleteNote|{\"note\":[\"3\",2],\"playerId\":\"" + Id + "\"}", s.Wait("DeleteNote|"));
        Assert.True(Session.Shown("SeasonRewardScreen"));
        Assert.Equal(("10", "20", "30"), (Session.Text("GoldReward"), Session.Text("WeeklyReward"), Session.Text("MonthlyReward")));
        Assert.Equal(1, PlayerManager.instance.lostGames);
    }

    [Fact]
    public void FreeChipsAreCreditedOnlyOnClaim()
    {
        using Session s = new Session();
        Login(s);
        s.Send("note|{\"note\":[\"4\",3,250]}", () => Session.Shown("PopupMessage"));
        // The popup offers the chips, but nothing is credited, sent or deleted until it is
        // confirmed.
        Assert.StartsWith("You receive 250 free chips", Session.Text("PopupText"));
        s.Frames(0.3);
        Assert.Equal((100, 0, 0), (PlayerManager.instance.chips, s.Count("SendTransaction"), s.Count("DeleteNote")));
        s.Tap("PopupConfirm click");
        Assert.Contains("\"amount\":\"250\",\"type\":\"AdminFreeChips\"", s.Wait("SendTransaction|"));
        Assert.Equal("DeleteNote|{\"note\":[\"4\",3,250],\"playerId\":\"" + Id + "\"}", s.Wait("DeleteNote|"));
        // 100 from Login plus the 250 claimed.
        Assert.Equal(350, PlayerManager.instance.chips);
        s.Send("message|{\"m\":\"hello\"}", () => s.Log.Contains("[SocketIO] Message: hello"));
    }

    [Fact]
    public void TransactionAndUpdateReachTheServer()
    {
        using Session s = new Session();
        s.Tap("ServerManager TestSendTransaction");
        s.Tap("ServerManager TestUpdatePlayer");
        Assert.Matches("\"amount\":\"-?\\d+\",\"type\":\"Test\"", s.Wait("SendTransaction|"));
        Assert.Matches("^UpdatePlayer\\|{\"test\":\\d+,\"test2\":\\d+}$", s.Wait("UpdatePlayer|"));
    }

    [Fact]
    public void AdminCallsReachTheServer()
    {
        using Session s = new Session();
        s.Tap("DeviceId = dev1");
        s.Tap("Amount = 50");
        s.Tap("ServerManager TestGiveUserFreeChips AdminPanel");
        Assert.Equal("GiveUserFreeChips|{\"deviceId\":\"dev1\",\"amount\":50}", s.Wait("GiveUserFreeChips|"));
        s.server.received.Clear();
        s.Tap("Amount = fifty");
        s.Tap("ServerManager TestGiveUserFreeChips AdminPanel");
        // A non-numeric amount is sent as 0.
        Assert.Equal("GiveUserFreeChips|{\"deviceId\":\"dev1\",\"amount\":0}", s.Wait("GiveUserFreeChips|"));
        s.Send("giveUserFreeChips|{\"result\":1}", () => Session.Text("PopupText") == "GiveUserFreeChips Successful");
        s.Send("giveUserFreeChips|{\"result\":0}", () => Session.Text("PopupText") == "GiveUserFreeChips error: no user with this deviceId");
        string[] calls = { "EndSeason", "CalculateRanking", "DeleteBots", "GenerateRankingUsers", "DeleteGeneratedUsers", "LeaveGame", "Logout", "PreventTimeout" };
        // All eight calls are tapped first and then waited for one by one, so every one of them
        // must reach the server even when sent back to back.
        foreach (string call in calls) s.Tap("ServerManager " + call);
        foreach (string call in calls) s.Wait(call);
    }

    [Fact]
    public void KillServerInAGameShowsTheLostConnection()
    {
        using Session s = new Session();
        Login(s);
        s.Send(Game, () => !Session.Shown("MainMenuScreen"));
        s.Tap("ServerManager KillServer");
        s.Until(() => !Server.isConnected);
        Assert.Equal("KillServer|KillServer\n\"", s.Wait("KillServer"));
        // Inside a game, losing the connection brings up this popup.
        Assert.Equal("Sorry, You lost your internet connection", Session.Text("PopupText"));
    }

    [Fact]
    public void ConnectionLossOutOfAGameShowsNoPopupAndReconnects()
    {
        using Session s = new Session();
        bool disconnected = false;
        ServerManager.OnSocketDisconnected = () => disconnected = true;
        // Stop aborts every client socket and stops both listeners.
        s.server.Stop();
        s.Until(() => disconnected && !Server.isConnected && !Server.isLogged);
        s.Until(() => s.Log.Contains("Warning: Ping failed"));
        // Out of a game, the failed ping and the disconnection show no popup.
        Assert.False(Session.Shown("PopupMessage"));
        s.server.received.Clear();
        // Clearing first makes the LoginGuest waited for below the one sent on reconnection. Start
        // listens on the same ports again.
        s.server.Start();
        s.Until(() => Server.isLogged);
        s.Wait("LoginGuest|");
    }
}
