/*
 * Picks random footstep, jump and landing clips from arrays set on the asset, avoiding the clip
 * picked last time, and turns a serialized list of tag and data pairs into a lookup dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Character/Footsteps Data")]
public class FootstepsData : ScriptableObject
{
	// -----------------------

	[SerializeField] private AudioClip[] m_stepClips;
	[SerializeField] private AudioClip[] m_jumpClips;
	[SerializeField] private AudioClip[] m_landClips;

	/// <summary>
	/// These last-picked indices live on the asset, so every character using the same FootstepsData
	/// shares one no-repeat history.
	/// </summary>
	private int m_lastStep;
	private int m_lastJump;
	private int m_lastLand;

	// -----------------------

	public AudioClip GetFootstepClip() { return GetRandomClip(m_stepClips, ref m_lastStep); }
	public AudioClip GetJumpClip() { return GetRandomClip(m_jumpClips, ref m_lastJump); }
	public AudioClip GetLandClip() { return GetRandomClip(m_landClips, ref m_lastLand); }

	// -----------------------

	private AudioClip GetRandomClip(AudioClip[] array, ref int lastIndex)
	{
		// A null or empty array yields null, which callers treat as no sound; with a single clip
		// the loop exits at once and repeats that clip.
		if (array == null || array.Length == 0) return null;
		int newIndex;
		do
		{
			newIndex = Random.Range(0, array.Length);
		} while (newIndex == lastIndex && array.Length > 1);
		lastIndex = newIndex;
		return array[newIndex];
	}
}

// -----------------------

[System.Serializable]
public class PairStringFootstepsData
{
	public string key;
	public FootstepsData value;
}

public static class PairStringFootstepsDataExtensions
{
	public static Dictionary<string, FootstepsData> ToDictionary(this List<PairStringFootstepsData> list)
	{
		Dictionary<string, FootstepsData> result = new Dictionary<string, FootstepsData>();
		foreach (var p in list)
			result.Add(p.key, p.value);
		return result;
	}
}
