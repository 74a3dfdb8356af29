/*
 * Holds the running match. StartNewGame stores the game type, bid and GameData, zeroes both hands'
 * scores, shows the opponent's name and hides the main menu. During play, HandleGameActionData
 * applies the opponent's actions, either raising a score or showing an emoticon. An opponent's
 * disconnect ends the match as a win. The static instance is set in Awake, so other scripts can
 * reach it only after this object has woken.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;

    public Hand thisPlayerHand = new Hand();
    public Hand otherPlayerHand = new Hand();

    public EmoticonsPanel emoticonsPanel;
    public Text opponentNameText;

    public GameType gameType;
    public Bid bid;
    public GameData gameData;

    void Awake()
    {
        instance = this;
    }

    public void StartNewGame(GameType gameType, Bid bid, GameData gameData)
    {
        this.gameType = gameType;
        this.bid = bid;
        this.gameData = gameData;

        thisPlayerHand.playerOfThisHand.score = 0;
        otherPlayerHand.playerOfThisHand.score = 0;
        opponentNameText.text = gameData.opponentName;
        MainMenuScreen.instance.gameObject.SetActive(false);
    }

    /// <summary>
    /// Applies the opponent's action. A round winner's value is seen from the sender: 0 the sender won, 1 this player.
    /// </summary>
    public void HandleGameActionData(JSONObject action)
    {
        // The name is parsed as PlayerManager.SendActionToServer writes it with action.ToString();
        // an unknown name makes Enum.Parse throw.
        GameAction type = (GameAction)Enum.Parse(typeof(GameAction), action["type"].str);
        int value = action["value"].n;

        switch (type)
        {
            case GameAction.ShowEmoticon:
                emoticonsPanel.ShowOpponentEmoticon(value);
                break;
            case GameAction.ReportRoundWinner:
                if (value == 0)
                {
                    otherPlayerHand.playerOfThisHand.score++;
                }
                else if (value == 1)
                {
                    thisPlayerHand.playerOfThisHand.score++;
                }
                break;
        }
    }

    public void FinishGameByOpponentDisconnect(float gameLength)
    {
        MatchEndScreen.instance.Show(true, gameLength);
    }
}
