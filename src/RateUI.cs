/*
 * Rate prompt that fades in and out. Show sets the text, offering three times adValue, and stores
 * both callbacks. OK and Cancel run their callback, then Hide plays the alpha tween in reverse,
 * and OnFinished deactivates the object.
 */
using UnityEngine;
using FenveTia;

public class RateUI : MonoBehaviour
{
	public UILabel Description;

	private SSTools.Callback _okCallback;
	
	private SSTools.Callback _cancelCallback;

	private EventDelegate _onFinishedDelegate;

	private void Hide()
	{
		TweenAlpha tw = GetComponent<TweenAlpha>();

		// Created once and reused, so RemoveOnFinished in OnFinished removes the same instance it
		// added.
		if (_onFinishedDelegate == null)
			_onFinishedDelegate = new EventDelegate(OnFinished);
		tw.SetOnFinished(_onFinishedDelegate);

		tw.PlayReverse();
	}

	public void OnCancel()
	{
		if (_cancelCallback != null)
			_cancelCallback();

		Hide();
	}

	private void OnFinished()
	{
		GetComponent<TweenAlpha>().RemoveOnFinished(_onFinishedDelegate);
		gameObject.SetActive(false);
	}
	
	public void OnOk()
	{
		if (_okCallback != null)
			_okCallback();
            
		Hide();
	}

	public void Show(int adValue, SSTools.Callback okCallback, SSTools.Callback cancelCallback)
	{
		Description.text = "Like the game? Please rate us and get $" + (adValue * 3).ToString() + " in game funds!";

		_okCallback = okCallback;
		_cancelCallback = cancelCallback;
		
		gameObject.SetActive(true);

		TweenAlpha tw = GetComponent<TweenAlpha>();
		// Clears finished handlers so a leftover hide handler cannot deactivate the panel after
		// fading in.
		tw.onFinished.Clear();
		tw.value = 0;
		tw.PlayForward();
	}
}
