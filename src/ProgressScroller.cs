/*
 * Counts a label from ValueBegin to ValueEnd in timed steps, optionally driving a slider, and
 * fires a callback when the end is reached. PlayProgress works out the step size and starts a
 * repeating vp_Timer. Each tick, OnStepCompleted advances _current, clamps it to ValueEnd,
 * refreshes the label and slider, and replays the TweenScale pulse.
 */
using System;
using UnityEngine;
using FenveTia;

public class ProgressScroller : MonoBehaviour
{
	public UILabel ActiveValue;
	public UISlider Progress;
	public float Duration = 5.0f;
	public float StepDuration = 0.25f;
	public int ProgressBegin = 0;
	public int ProgressEnd = 0;
	public int ValueBegin = 0;
	public int ValueEnd = 0;

	public bool ShowSign = false;

	private TweenScale _tws;
	private SSTools.Callback _onCompleted;
	
	protected int _current;
	
	protected int _step;

	protected vp_Timer _timer = null;

	protected bool _init = false;

	public void Awake()
	{
		Init();
	}

	/// <summary>
	/// Guarded so Awake and PlayProgress can both call it. If no label is assigned, it uses the one
	/// on the same object.
	/// </summary>
	private void Init()
	{
		if (!_init)
		{
			_init = true;
			if(ActiveValue == null)
				ActiveValue = GetComponent<UILabel>();

			ActiveValue.text = string.Empty;
			_tws = ActiveValue.GetComponent<TweenScale>();
		}
	}

	private void OnStepCompleted()
	{
		_current += _step;
		
		// Clamps overshoot in the direction of travel so the last step lands exactly on ValueEnd,
		// which the completion check below needs.
		if (_step > 0 ? _current > ValueEnd : _current < ValueEnd)
			_current = ValueEnd;
		
		ActiveValue.text = (ShowSign && _current >= 0 ? "+" : string.Empty) + _current.ToString();
		
		UpdateProgress();
		
		_tws.ResetToBeginning();
		_tws.PlayForward();
		
		if (_current == ValueEnd)
		{
			if (_onCompleted != null)
			{
				_onCompleted();
				// Cleared after firing so the callback runs only once per PlayProgress.
				_onCompleted = null;
			}
		}
	}

	public void PlayProgress(SSTools.Callback completed)
	{
		Init();

		_onCompleted = completed;
		
		int diff = ValueEnd - ValueBegin;
		int steps = Mathf.RoundToInt(Duration / StepDuration);
		
		_tws.duration = StepDuration;
		
		// For example, Duration 5 and StepDuration 0.25 give 20 steps, and a diff of 150 gives a
		// step of ceil(7.5) = 8. The step is never below 1.
		_step = Mathf.Clamp(Mathf.CeilToInt((float)Mathf.Abs(diff) / steps), 1, int.MaxValue);

		if (diff < 0)
			_step = -_step;

		_current = ValueBegin;

		if (_timer != null)
			_timer.Cancel();
		// The tick count is ceil(diff / _step), which is 19 for 150 / 8. The last tick reaches 152
		// and is clamped to 150.
		_timer = vp_Timer.In(StepDuration, OnStepCompleted, Mathf.CeilToInt((float)diff / _step), StepDuration);
	}

	public void Reset()
	{
		_current = 0;
		ValueBegin = 0;
		ValueEnd = 0;

		if (_timer != null)
			_timer.Cancel();
		ActiveValue.text = string.Empty;
		_tws.ResetToBeginning();

		if (Progress != null && ProgressEnd != 0)
			Progress.value = Mathf.Clamp01((float)(ProgressBegin + _current) / ProgressEnd);
	}

	protected virtual void UpdateProgress()
	{
		if(Progress != null && ProgressEnd != 0)
			Progress.value = Mathf.Clamp01((float)(ProgressBegin + _current) / ProgressEnd);
	}
}
