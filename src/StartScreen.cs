/*
 * On socket login, hides itself and shows the main menu, but only while it is still shown. It
 * subscribes in Awake and unsubscribes in OnDestroy.
 */
using UnityEngine;

public class StartScreen : MonoBehaviour
{
    public static StartScreen instance;

    void Awake()
    {
        instance = this;
        ServerManager.OnSocketLogin += OnLogin;
    }

    void OnDestroy()
    {
        ServerManager.OnSocketLogin -= OnLogin;
    }

    void OnLogin()
    {
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
            MainMenuScreen.instance.gameObject.SetActive(true);
        }
    }
}
