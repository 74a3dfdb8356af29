using UnityEngine;

/// <summary>
/// This class adds some extra float array methods.
/// We use floats to describe colors so we can check if a given color is on range using one method.
/// </summary>
public static class ArraysExtensions {

	/// <summary>
	/// Gets it there is a float between minInclusive and maxInclusive.
	/// </summary>
	/// <param name="arr">The array.</param>
	/// <param name="minInclusive">Min inclusive.</param>
	/// <param name="maxInclusive">Max inclusive.</param>
	public static bool IsBetween(this float[] arr, float[] minInclusive, float[] maxInclusive)
	{
		// Each bound is read at the same index as arr, so both bound arrays must be at least as
		// long as arr. An empty arr returns true.
		for (int i = 0; i < arr.Length; i++) {
			if (arr [i] < minInclusive[i] || arr [i] > maxInclusive[i]) {
				return false;
			}
		}

		return true;
	}

}
