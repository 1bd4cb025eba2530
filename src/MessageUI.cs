using UnityEngine;

/// <summary>
/// Fades a message dialog in and out with its TweenAlpha. Show fills the labels and fades in. OnOk
/// runs the ok callback once and fades out. OnFinished then hides the object and calls the closed
/// callback, which MessageManager uses to show its next message.
/// </summary>
public class MessageUI : MonoBehaviour {

	public UILabel Title;
	public UILabel Message;
	public UILabel OkLabel;

	private string _defaultOkLabel;

	private SSTools.Callback _okCallback; 
	private SSTools.Callback _closedCallback;

	private EventDelegate _onFinishedDelegate;
	private bool _done;

	void Hide()
	{
		TweenAlpha tweenAlpha = GetComponent<TweenAlpha>();
		
		if (_onFinishedDelegate == null)
		{
			_onFinishedDelegate = new EventDelegate(OnFinished);
		}
		
		tweenAlpha.SetOnFinished(_onFinishedDelegate);
		
		tweenAlpha.PlayReverse();
		// Blocks repeated OK presses while fading out.
		_done = true;
	}

	void OnFinished() {
		// Detached so the next fade-in does not hide the dialog when it finishes.
		GetComponent<TweenAlpha>().RemoveOnFinished(_onFinishedDelegate);
		gameObject.SetActive(false);

		if(_closedCallback != null) {
			_closedCallback();
		}
	}

	public void OnOk() {
		if(!_done) {
			if(_okCallback != null) {
				_okCallback();
			}
			Hide();
		}
	}

	public void Show(string title, string message, SSTools.Callback okCallback, 
		SSTools.Callback onClosedCallback, string oktext) {

		_done = false;

		// The first Show captures the scene's label text as the default, used whenever oktext is
		// null or empty.
		if(string.IsNullOrEmpty(_defaultOkLabel)) {
			_defaultOkLabel = OkLabel.text;
		}
		_okCallback = okCallback;
		_closedCallback = onClosedCallback;

		Title.text = title;
		Message.text = message;

		if(!string.IsNullOrEmpty(oktext)) {
			OkLabel.text = oktext;
		}
		else {
			OkLabel.text = _defaultOkLabel;
		}

		gameObject.SetActive(true);

		TweenAlpha tweenAlpha = GetComponent<TweenAlpha>();
		
		// Clears any leftover hide handler so it cannot fire at the end of this fade-in.
		tweenAlpha.onFinished.Clear();
		tweenAlpha.value = 0f;
		tweenAlpha.PlayForward();
	}
}
