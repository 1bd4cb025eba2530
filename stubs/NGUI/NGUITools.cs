// Stand-in for NGUI 3.x: NGUITools, the helpers the scripts call. Sounds play on one shared AudioSource (nothing is heard).
using UnityEngine;

public static class NGUITools
{
	static AudioSource mSource;

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
		{
			T comp = t.gameObject.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}

	public static AudioSource PlaySound(AudioClip clip, float volume)
	{
		if (clip == null || volume <= 0.01f) return null;
		// The stub gives the source its own new GameObject, whereas NGUI plays the sound on the
		// scene's AudioListener.
		if (mSource == null) mSource = new GameObject("NGUI Sound").AddComponent<AudioSource>();
		mSource.volume = volume;
		mSource.PlayOneShot(clip);
		return mSource;
	}

	public static void SetLayer(GameObject go, int layer)
	{
		go.layer = layer;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; ++i) SetLayer(t.GetChild(i).gameObject, layer);
	}

	public static T AddMissingComponent<T>(GameObject go) where T : Component
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		return comp;
	}

	public static void SetActive(GameObject go, bool state, bool compatibilityMode)
	{
		if (go) go.SetActive(state);
	}
}
