/*
 * Holds a coin amount, its currency type and a callback that takes a float, all set once in the
 * constructor.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;

public class SpawnCoinAnimation
{
    /// <summary>
    /// Setters are private, so these values cannot change after construction.
    /// </summary>
    public int coinAmount { get; private set; }
    public Action<float> actionAfterAnimation { get; private set; }
    public CurrencyType currencyType { get; private set; }

    public SpawnCoinAnimation(int coinAmount, CurrencyType currencyType, Action<float> actionAfterAnimation)
    {
        this.coinAmount = coinAmount;
        this.currencyType = currencyType;
        this.actionAfterAnimation = actionAfterAnimation;
    }
}
