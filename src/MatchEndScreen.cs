/*
 * Shows a finished match's result and length, then the answer to a rematch. Awake records the
 * instance and hides the screen until Show fills the texts and shows it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MatchEndScreen : MonoBehaviour
{
    public static MatchEndScreen instance;

    public Text resultText;
    public Text gameLengthText;
    public Text rematchText;

    void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    public void Show(bool win, float gameLength)
    {
        resultText.text = win ? "You win" : "You lose";
        gameLengthText.text = gameLength.ToString();
        gameObject.SetActive(true);
    }

    public void RematchAccepted()
    {
        rematchText.text = "Rematch accepted";
    }

    public void RematchDeclined()
    {
        rematchText.text = "Rematch declined";
    }
}
