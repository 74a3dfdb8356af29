/*
 * Shows a season's gold, weekly and monthly reward amounts. Awake records the instance and hides
 * the screen until ShowRewardScreen fills the three texts and shows it.
 */
using UnityEngine;
using UnityEngine.UI;

public class SeasonRewardScreen : MonoBehaviour
{
    public static SeasonRewardScreen instance;

    public Text goldRewardText;
    public Text weeklyRewardText;
    public Text monthlyRewardText;

    void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    public void ShowRewardScreen(int goldReward, int weeklyReward, int monthlyReward)
    {
        goldRewardText.text = goldReward.ToString();
        weeklyRewardText.text = weeklyReward.ToString();
        monthlyRewardText.text = monthlyReward.ToString();
        gameObject.SetActive(true);
    }
}
