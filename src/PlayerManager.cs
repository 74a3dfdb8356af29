/*
 * Holds the local player's id, name, chips and lost-game count, and carries play to the server: it
 * builds game-action JSON, reports chip gains as transactions and pushes name changes. Awake
 * subscribes ChangeName to the static ServerManager.OnNameAvailableConfirm, and OnDestroy removes
 * it so the event keeps no destroyed instance.
 */
using UnityEngine;

public class PlayerManager : MonoBehaviour
{
    public static PlayerManager instance;

    public string playerId;
    public string playerName;
    public int chips;
    public int lostGames;

    void Awake()
    {
        instance = this;
        ServerManager.OnNameAvailableConfirm += ChangeName;
    }

    void OnDestroy()
    {
        ServerManager.OnNameAvailableConfirm -= ChangeName;
    }

    public void SetPlayer(JSONObject data)
    {
        playerId = data["id"].str;
        playerName = data["name"].str;
        chips = data["chips"].n;
    }

    public void SendActionToServer(GameAction action, int value, bool actionEndsGame, string data)
    {
        JSONObject actionData = new JSONObject();
        actionData.AddField("type", action.ToString());
        actionData.AddField("value", value);
        actionData.AddField("data", data);
        ServerManager.instance.SendGameAction(actionData, actionEndsGame);
    }

    public void AddRewardedAdChips(int amount, Transform startPoint)
    {
        AddChips(amount, "RewardedAd");
    }

    public void AddAdminFreeChips(int amount, Transform startPoint)
    {
        AddChips(amount, "AdminFreeChips");
    }

    void AddChips(int amount, string type)
    {
        // The local total is raised first, and then only the gained amount is sent. For example,
        // 100 chips plus a 50-chip reward logs "Chips: 150" and sends 50 with the given type.
        chips += amount;
        Debug.Log("Chips: " + chips);
        ServerManager.instance.SendTransaction(amount, type);
    }

    public void LoseGame()
    {
        lostGames++;
    }

    void ChangeName(string nickname)
    {
        playerName = nickname;
        JSONObject playerData = new JSONObject();
        playerData.AddField("name", nickname);
        ServerManager.instance.UpdatePlayerData(playerData);
    }
}
