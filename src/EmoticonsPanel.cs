/*
 * Shows emoticons for both players. Start gives each Emoticon under the panel the sprite with the
 * same index, in hierarchy order. The opponent's emoticon is later shown by that index, and the
 * player's own by sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmoticonsPanel : MonoBehaviour
{
    public Sprite[] sprites;
    public Image playerEmoticon;
    public Image opponentEmoticon;

    private Emoticon[] emoticons;

    void Start()
    {
        emoticons = gameObject.GetComponentsInChildren<Emoticon>();
        for (int i = 0; i < emoticons.Length; i++)
        {
            emoticons[i].SetEmoticonSprite(sprites[i], i);
        }
    }

    public void ShowEmoticon(Sprite sprite)
    {
        playerEmoticon.sprite = sprite;
    }

    public void ShowOpponentEmoticon(int id)
    {
        opponentEmoticon.sprite = emoticons[id].GetSprite();
    }
}
