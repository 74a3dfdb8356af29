/*
 * A single popup with a message, a button label and an optional confirm callback. Show replaces
 * any earlier callback, and Confirm hides the popup and runs the callback at most once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PopupMessage : MonoBehaviour
{
    public static PopupMessage instance;

    public Text messageText;
    public Text buttonText;
    public Button confirmButton;

    private Action onConfirm;

    void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    public void Show(string message, string button, Action onConfirm = null)
    {
        this.onConfirm = onConfirm;
        messageText.text = message;
        buttonText.text = button;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Wired to the confirm button: runs onConfirm once and hides the popup.
    /// </summary>
    public void Confirm()
    {
        Action action = onConfirm;
        // The callback is cleared before it runs, so a callback that opens a new popup with Show
        // keeps the new callback.
        onConfirm = null;
        gameObject.SetActive(false);
        ActionsManager.RunAction(action);
    }

    public Transform GetConfirmButtonPosition()
    {
        return confirmButton.transform;
    }
}
