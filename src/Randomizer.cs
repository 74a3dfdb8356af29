/*
 * One shared System.Random gives a coin flip and ranged numbers; for example, GetRandomNumber(1,
 * 4) gives 1, 2 or 3.
 */
using System;

public static class Randomizer
{
    private static Random random = new Random();

    public static bool GetRandomDecision()
    {
        return random.Next(2) == 0;
    }

    /// <summary>
    /// max is excluded.
    /// </summary>
    public static int GetRandomNumber(int min, int max)
    {
        return random.Next(min, max);
    }
}
