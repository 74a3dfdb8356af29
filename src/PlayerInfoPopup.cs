/*
 * Shows a player's name and level in a popup: Awake records the instance and hides it, and
 * ShowPlayer fills both texts and shows it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerInfoPopup : MonoBehaviour
{
    public static PlayerInfoPopup instance;

    public Text nameText;
    public Text levelText;

    void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    public void ShowPlayer(PlayerInfo info)
    {
        nameText.text = info.name;
        levelText.text = info.level.ToString();
        gameObject.SetActive(true);
    }
}
