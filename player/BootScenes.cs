// The Intro and LevelLoader scenes, built from the game's IntroManager and LevelLoader.
using UnityEngine;

namespace Player
{
	// Stands in for the intro's Animation: at its end it delivers the animation event OnIntroFinished.
	public class IntroAnimation : MonoBehaviour
	{
		/// <summary>
		/// Seconds from the first Update until OnIntroFinished is sent.
		/// </summary>
		public float Length = 2f;
		float _end = -1f;

		void Update()
		{
			// The first Update only fixes the end time, so the countdown starts when the component
			// first runs: a first frame at time 3 with Length 2 fires on the first frame at time 5
			// or later.
			if (_end < 0f) _end = Time.time + Length;
			else if (Time.time >= _end)
			{
				// Disabling comes before the message, so Update cannot reach this branch again and
				// send OnIntroFinished a second time.
				enabled = false;
				SendMessage("OnIntroFinished");
			}
		}
	}

	public static class BootScenes
	{
		public static void Intro()
		{
			GameObject root = Make.Object("Intro", null);
			IntroManager intro = root.AddComponent<IntroManager>();
			intro.LogoTexture = Make.Add<UITexture>("Logo", root.transform);
			// Gives the logo widget a 1×1 texture rather than none.
			intro.LogoTexture.mainTexture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
			// It sits on the same object as IntroManager, which is the object its SendMessage
			// reaches.
			root.AddComponent<IntroAnimation>();
		}

		public static void LevelLoader()
		{
			GameObject root = Make.Object("LevelLoader", null);
			LevelLoader loader = root.AddComponent<LevelLoader>();
			loader.ProgressLabel = Make.Label("Progress", root.transform, string.Empty);
			loader.Hint = Make.Label("Hint", root.transform, string.Empty);
			loader.HintTexts = new[] {
				"Hint: deliver cargo on time to earn more.",
				"Hint: watch your fuel gauge and refuel at fuel stations.",
				"Hint: the GPS shows the way to your destination."
			};
			loader.FntCache = Make.Object("FontCache", root.transform);
			loader.LoadingLight = Make.Add<Light>("LoadingLight", root.transform);
		}
	}
}
