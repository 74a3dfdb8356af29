/*
 * Lists the ranking as numbered lines in one text. Awake records the instance but, unlike the
 * other screens, leaves it shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankingScreen : MonoBehaviour
{
    public static RankingScreen instance;

    public Text rankingText;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// data: the players in rank order, each {"name", "points"}.
    /// </summary>
    public void RefreshRanking(JSONObject data)
    {
        string[] lines = new string[data.Count];
        for (int i = 0; i < data.Count; i++)
        {
            // For example, a first entry of {"name":"P","points":30} gives "1. P 30".
            lines[i] = (i + 1) + ". " + data[i]["name"].str + " " + data[i]["points"].n;
        }
        rankingText.text = string.Join("\n", lines);
    }
}
