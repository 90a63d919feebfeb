/*
 * Holds small, medium and large font sizes for one screen resolution, and orders them by
 * resolution so that lists of them can be sorted.
 */
using System;

[System.Serializable]
public class fontSizes : IComparable
{
	public int resolution;
	public int small;
	public int medium;
	public int large;
	
	public fontSizes(int _resolution, int _small, int _medium, int _large)
	{
		resolution = _resolution;
		small = _small;
		medium = _medium;
		large = _large;
	}
	
	/// <summary>
	/// The sizes play no part: equal resolutions compare as 0.
	/// </summary>
	int System.IComparable.CompareTo(object obj)
	{
		fontSizes other = (fontSizes)obj;
		if(resolution < other.resolution)
		{
			return -1;
		}
		if(resolution > other.resolution)
		{
			return 1;
		}
		return 0;
	}
}
