// Stand-in for UnityEngine (Unity 4.x): audio types. Plain: nothing is heard; a source keeps its settings and
// whether it plays.
namespace UnityEngine
{
	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		[field: SerializeField] public float volume { get; set; } = 1f;
		[field: SerializeField] public float pitch { get; set; } = 1f;
		[field: SerializeField] public AudioClip clip { get; set; }
		public bool isPlaying { get; private set; }

		public void PlayOneShot(AudioClip clip) { isPlaying = true; }
	}

	public class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
	}
}
