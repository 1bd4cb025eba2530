/*
 * Switches effect GameObjects on and off for the scene, reached through a static Instance that
 * Awake sets.
 */
using UnityEngine;

public class IWEffectManager : MonoBehaviour
{
	public GameObject[] Effects;

	private static IWEffectManager _instance;

	void Awake()
	{
		_instance = this;
	}

	public static IWEffectManager Instance
	{
		get { return _instance; }
	}

	public void ActivateEffect(int effectNumber, bool active)
	{
		// Only the upper bound is checked; a number at or past Effects.Length is ignored.
		if (effectNumber < Effects.Length)
		{
			Effects[effectNumber].SetActive(active);
		}
	}
}
