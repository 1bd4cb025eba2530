/*
 * Screen-wide fade overlay driven by one alpha tween, reached through the static Instance set in
 * Awake. DoFadeOut plays the tween in reverse and then runs its callback. DoCycle does the same,
 * then plays forward after the end of the frame and runs the completion callback. DoFadeIn only
 * plays forward. A request is ignored while the tween still has a finished handler attached, so
 * one transition must end before the next starts.
 */
using System;
using System.Collections;

using UnityEngine;

public class OverlayManager : MonoBehaviour {
	// static options
	private static OverlayManager _instance;

	// internal vars
	private bool _cycle = true;
	private EventDelegate _fadeInEventDelegate;
	private EventDelegate _fadeOutEventDelegate;

	private SSTools.Callback _callback;
	private SSTools.Callback _completed;

	public TweenAlpha Overlay;

	#region Public Methods

	private void Awake() {
		_instance = this;
	}

	public void DoCycle(SSTools.Callback c, SSTools.Callback compl) {
		// The finished delegates are created in Start, so these calls depend on Start having run.
		if (Overlay.onFinished.Count <= 0) {
			_cycle = true;
			_callback = c;
			_completed = compl;
			
			Overlay.value = 0f;
			Overlay.enabled = true;
			Overlay.gameObject.SetActive(true);
			Overlay.SetOnFinished(_fadeOutEventDelegate);
			Overlay.PlayReverse();

			OutFont();
		}
	}

	public void DoFadeIn(SSTools.Callback compl) {
		if (Overlay.onFinished.Count <= 0) {
			_callback = null;
			_completed = compl;
			
			Overlay.gameObject.SetActive(true);
			Overlay.enabled = true;
			Overlay.value = 1f;
			Overlay.SetOnFinished(_fadeInEventDelegate);
			Overlay.PlayForward();
		}
	}

	public void DoFadeOut(SSTools.Callback c) {
		if (Overlay.onFinished.Count <= 0) {
			_cycle = false;
			_callback = c;

			Overlay.value = 0f;
			Overlay.enabled = true;
			Overlay.gameObject.SetActive(true);
			Overlay.SetOnFinished(_fadeOutEventDelegate);
			Overlay.PlayReverse();

			OutFont();
		}
	}

	public bool IsPlaying() {
		return Overlay.gameObject.activeSelf;
	}

	public static OverlayManager Instance {
		get { return _instance; }
	}

	private void OnDestroy() {
		_instance = null;
	}

	private void OutFont() {
		// Labels grow by one point and shrink back 0.2 seconds later through the name-based Invoke
		// of inFont, giving a short pulse.
		UILabel[] labels = gameObject.GetComponentsInChildren<UILabel>();
		foreach (UILabel s in labels) {
			s.fontSize += 1;
		}

		Invoke("inFont",0.2f);
	}

	private void inFont() {
		UILabel[] labels = gameObject.GetComponentsInChildren<UILabel>();
		foreach (UILabel s in labels) {
			s.fontSize -= 1;
		}
	}
	
	private void OnFadeInCompleted() {

		if (_completed != null) {
			_completed();
		}

		Overlay.RemoveOnFinished(_fadeInEventDelegate);
		// Deactivating the overlay also makes IsPlaying report false.
		Overlay.gameObject.SetActive(false);
	}

	private void OnFadeOutCompleted() {

		if (_callback != null) {
			_callback();
		}
		_callback = null;


		Overlay.RemoveOnFinished(_fadeOutEventDelegate);
		// The fade-in starts from a coroutine after the end of the current frame, not inside the
		// tween's finished event.
		if (_cycle) {
			Overlay.SetOnFinished(_fadeInEventDelegate);
			StartCoroutine(StartFadeIn());	
		}
	}

	public void SetBlack() {
		Overlay.gameObject.SetActive( true );
		Overlay.value = 1f;
	}

	private void Start() {

		// message when done animation
		_fadeInEventDelegate = new EventDelegate(OnFadeInCompleted);
		_fadeOutEventDelegate = new EventDelegate(OnFadeOutCompleted);
	}

	private IEnumerator StartFadeIn() {
		yield return new WaitForEndOfFrame();
		Overlay.PlayForward();
	}


	#endregion
}
