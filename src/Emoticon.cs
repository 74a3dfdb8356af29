/*
 * A button that, once given a sprite and id, shows that sprite on its parent emoticons panel when
 * clicked and sends the id to the server.
 */
using UnityEngine;
using UnityEngine.UI;

public class Emoticon : MonoBehaviour {

	Button myButton;
	EmoticonsPanel emoticonsPanel;
	int emoticonID;

	void Awake(){
		myButton = GetComponent<Button> ();
		emoticonsPanel = GetComponentInParent<EmoticonsPanel> ();
	}

	public void SetEmoticonSprite(Sprite sprite, int id){
		// Covers a call made before Awake has run, so the button is fetched here first.
		if(myButton == null) myButton = GetComponent<Button> ();
		emoticonID = id;
		myButton.image.sprite = sprite;
		myButton.onClick.AddListener (ShowEmoticon);
	}

	void ShowEmoticon(){
		emoticonsPanel.ShowEmoticon (GetSprite ());
		PlayerManager.instance.SendActionToServer(GameAction.ShowEmoticon,emoticonID, false, string.Empty);
	}

	public Sprite GetSprite(){
		return myButton.image.sprite;
	}
}
