/// <summary>
/// Shows a busy indicator by lighting a window of CycleSize dots every 0.2 seconds, sweeping the
/// window forward across Dots, then back, then starting over.
/// </summary>
public class NetworkUI : UnityEngine.MonoBehaviour
{
	public int CycleSize = 3;

	public UnityEngine.GameObject[] Dots;

	private int _idx;

	private float _nextUpdate;

	private bool _reverse;

	private void Start()
	{
		foreach (UnityEngine.GameObject dot in Dots)
		{
			dot.SetActive(false);
		}
		_nextUpdate = UnityEngine.Time.time + 0.2f;
	}

	private void Update()
	{
		// With 6 dots and a CycleSize of 3, the lit dots run 0-2, 1-3, 2-4, 3-5, then backward 2-4
		// and 1-3, and then repeat from 0-2.
		if (_nextUpdate < UnityEngine.Time.time)
		{
			_nextUpdate = UnityEngine.Time.time + 0.2f;
			foreach (UnityEngine.GameObject dot in Dots)
			{
				dot.SetActive(false);
			}
			if (_reverse)
			{
				for (int i = _idx; i >= 0; i--)
				{
					Dots[i].SetActive(true);
					if (_idx - i >= CycleSize - 1)
					{
						break;
					}
				}
				_idx--;
				if (_idx <= CycleSize - 1)
				{
					_reverse = false;
					_idx = 0;
				}
			}
			else
			{
				for (int i = _idx; i < Dots.Length; i++)
				{
					Dots[i].SetActive(true);
					if (i - _idx >= CycleSize - 1)
					{
						break;
					}
				}
				_idx++;
				if (_idx > Dots.Length - CycleSize)
				{
					_reverse = true;
					_idx = Dots.Length - 2;
				}
			}
		}
	}
}
