/*
 * Shows the player count of each room and the online total. Awake records the instance and hides
 * the screen. playersByBid needs at least as many entries as roomPlayersTexts.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuScreen : MonoBehaviour
{
    public static MainMenuScreen instance;

    public Text[] roomPlayersTexts;
    public Text onlinePlayersText;

    void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    public void RefreshPlayersRoomInfo(int[] playersByBid, int playersCount)
    {
        for (int i = 0; i < roomPlayersTexts.Length; i++)
        {
            roomPlayersTexts[i].text = playersByBid[i].ToString();
        }
        onlinePlayersText.text = playersCount + " online";
    }
}
