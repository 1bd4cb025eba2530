/*
 * Switches between menu sheets by playing an overlay alpha tween, either the normal Overlay or
 * BlackOverlay. When a sheet is already showing, the overlay plays once, OnFadeOutCompleted then
 * swaps the sheets and plays it again, and OnFadeInCompleted tells the new sheet and retries any
 * queued sheet. While either completion handler is attached to the overlay's onFinished, a switch
 * is in progress and new requests are refused. Start must run before any activation, because it
 * creates both delegates and sets the first active overlay.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class MenuSheetManager : MonoBehaviour {
	public TweenAlpha Overlay;
	public TweenAlpha BlackOverlay;
	
	public SSNotification Notification;

	private MenuSheet _active;
	private MenuSheet _prev;

	private MenuSheet _autoactivate;

	public float DefaultTransitionTime = 1.0f;

	private TweenAlpha _activeOverlay;

	private EventDelegate _fadeInEventDelegate, _fadeOutEventDelegate;

	public MenuSheet ActiveSheet {
		get {return _active;}
	}

	public bool ActivateSheet(MenuSheet sheet, bool blackTransition = false, float transitionTime = 0f) {
		if(_active != sheet) {
			// A handler still attached means a fade is running, so refuse; AutoActivateSheet
			// relies on this false to queue the sheet.
			if(_activeOverlay.onFinished.Count > 0) {
				return false;
			}
			if(blackTransition) {
				BlackOverlay.gameObject.SetActive(true);
				_activeOverlay = BlackOverlay;
			}
			else {
				_activeOverlay = Overlay;
			}
			
			// A non-positive time uses DefaultTransitionTime; a positive one sets duration 0, and
			// the wait happens in StartFadeIn instead.
			if(transitionTime <= 0) {
				_activeOverlay.duration = DefaultTransitionTime;
			}
			else {
				_activeOverlay.duration = 0;
			}

			_prev = _active;
			_active = sheet;
			
			if(_prev != null) {
				//fadeout then fadein..

				_activeOverlay.SetOnFinished(_fadeOutEventDelegate);
				// Rewinds the tween so StartFadeIn plays it again from its start.
				_activeOverlay.tweenFactor = 0f;
				StartCoroutine(StartFadeIn(transitionTime));
			}
			else {
				//fadein
				sheet.ActivateSheet();
				StartCoroutine(StartFadeIn(transitionTime));
				_activeOverlay.SetOnFinished(_fadeInEventDelegate);
				_activeOverlay.PlayForward();
			}
			return true;
		}
		// Requesting the sheet that is already active counts as success, so nothing gets queued.
		return true;
	}

	public void AutoActivateSheet(MenuSheet sheet) {
		if(!ActivateSheet(sheet)) {
			// Only the latest refused sheet is kept; it is retried after the current fade-in ends.
			_autoactivate = sheet;
		}
	}

	/// <summary>
	/// Detaching the fade-in handler empties onFinished, which lets ActivateSheet accept the queued
	/// sheet just below.
	/// </summary>
	void OnFadeInCompleted() {
		if(_activeOverlay == BlackOverlay) {
			BlackOverlay.gameObject.SetActive(false);
		}
		_activeOverlay.RemoveOnFinished(_fadeInEventDelegate);

		if(_active != null) {
			_active.OnFadeInCompleted();
			if(_autoactivate != null) {
				if(ActivateSheet(_autoactivate)) {
					_autoactivate = null;
				}
			}
		}
	}

	/// <summary>
	/// Midpoint of a switch: swap sheets, move the overlay to the fade-in handler, then play again
	/// after the frame ends.
	/// </summary>
	void OnFadeOutCompleted() {
		if(_prev != null) {
			_prev.DeactivateSheet();
		}
		if(_active != null) {
			_active.ActivateSheet();
			_active.OnFadeInStarted();
		}
		
		_activeOverlay.RemoveOnFinished(_fadeOutEventDelegate);
		_activeOverlay.SetOnFinished(_fadeInEventDelegate);
		StartCoroutine(StartFadeIn());
	}
	// Use this for initialization
	void Start () {
		Overlay.gameObject.SetActive (true);
		BlackOverlay.gameObject.SetActive (true);
		// Starts fully at value 1 on the black overlay.
		BlackOverlay.value = 1f;
		_activeOverlay = BlackOverlay;

		_fadeInEventDelegate = new EventDelegate(OnFadeInCompleted);
		_fadeOutEventDelegate = new EventDelegate(OnFadeOutCompleted);
	}

	IEnumerator StartFadeIn() {
		yield return new WaitForEndOfFrame();
		_activeOverlay.PlayForward();
	}
	
	/// <summary>
	/// With Timer 2, the panel is hidden for 2 seconds, then shown and played; afterwards the
	/// duration is forced to 0 and the tween is played again.
	/// </summary>
	IEnumerator StartFadeIn(float Timer) {
		if (Timer != 0f) {
			_activeOverlay.gameObject.GetComponent<UIPanel> ().alpha = 0f;
			yield return new WaitForSeconds (Timer);
			_activeOverlay.gameObject.GetComponent<UIPanel> ().alpha = 1f;
			_activeOverlay.PlayForward();
		}
		_activeOverlay.duration = 0f;
		_activeOverlay.PlayForward();

		yield break;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
