/*
 * Hides its own object on Awake, and applies one speed value to both Unity time and DOTween
 * tweens.
 */
using UnityEngine;
using DG.Tweening;

public class TestMode : MonoBehaviour
{
    public bool TestModeInEditor=true;

    public void Awake() {
        this.gameObject.SetActive(false);
    }
    public void GameSpeedChanged(float val)
    {
        Time.timeScale = val;
        DOTween.timeScale = val;
    }
}
