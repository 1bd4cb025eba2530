/*
 * Shows text notifications that slide in from just outside the top or bottom edge of the enclosing
 * UIPanel, rest for five seconds, then slide back out. Start must run before Add or
 * CancelActiveMessage, because it assigns _label and _tween and sets the tween's from and to
 * positions. Texts equal to the one on screen or to one already queued are ignored. A non-null
 * _timer marks a message as showing. ShowMessage and HideMessage chain through the tween's
 * onFinished callback, as in the alpha-fading notifier, but with position instead of alpha.
 */
using UnityEngine;

public class SSNotification : MonoBehaviour
{
    /// <summary>
    /// Chooses the panel edge the message slides in from. Any value besides BOTTOM uses the top
    /// edge.
    /// </summary>
    public ENotificationPlacement Placement = ENotificationPlacement.TOP;

    private UILabel _label;
    private TweenPosition _tween;
    private UIPanel _panel;
    private Transform _transf;
    /// <summary>
    /// Where the object sits in the scene before Start moves it. Messages come to rest there.
    /// </summary>
    private Vector3 _displayPosition;

    private vp_Timer _timer;
    private BetterList<string> _messages = new BetterList<string>();

    public void Add(string text, bool queue = true)
    {
        if (!ContainsMessage(text))
        {
            if (queue)
            {
                _messages.Add(text);
                ShowMessage();
            }
            else
            {
                // Non-queued mode: the queue is left holding only this text. If a message is
                // showing, it slides out and the hide callback then shows this one; otherwise it
                // is shown at once.
                _messages.Clear();
                _messages.Add(text);
                
                if (_timer != null)
                {
                    _timer.Cancel();
                    _timer = null;
                    HideMessage();
                }
                else
                {
                    ShowMessage();
                }
            }
        }
    }

    public void CancelActiveMessage(bool clearQueue = true)
    {
        if (_timer != null)
        {
            _timer.Cancel();
            _timer = null;
            // Unlike the timed hide, this snaps back to the off-panel start with no slide.
            _tween.ResetToBeginning();
            gameObject.SetActive(false);
            // Cleared so ContainsMessage no longer treats the cancelled text as on screen.
            _label.text = string.Empty;
        }

        if (clearQueue)
        {
            _messages.Clear();
        }
    }

    private bool ContainsMessage(string text)
    {
        // The text currently in the label counts as a duplicate too.
        if (_label.text == text)
        {
            return true;
        }

        foreach (string msg in _messages)
        {
            if (msg == text)
            {
                return true;
            }
        }

        return false;
    }

    private void HideMessage()
    {
        // Runs when the slide-out ends. It shows the next queued text, or empties the label and
        // deactivates the object.
        _tween.onFinished.Add(new EventDelegate(delegate()
        {
            if (!ShowMessage())
            {
                _label.text = string.Empty;
                gameObject.SetActive(false);
            }
        }));
        _tween.PlayReverse();
    }

    private void OnDestroy()
    {
        // Cancels the pending timed hide so it does not run after the object is destroyed.
        if (_timer != null)
        {
            _timer.Cancel();
            _timer = null;
        }
    }

    private bool ShowMessage()
    {
        if (_timer == null)
        {
            if (_messages.size == 0)
            {
                return false;
            }

            _timer = vp_Timer.In(5f, delegate()
            {
                HideMessage();
            });
            string message = _messages[0];
            _messages.RemoveAt(0);
            gameObject.SetActive(true);
            _label.text = message;
            // Removes any hide callback left by an earlier HideMessage, so it does not fire when
            // this slide-in ends.
            _tween.onFinished.Clear();
            // The slide-in starts at once. This delay is set again on every show.
            _tween.delay = 0f;
            _tween.PlayForward();
        }
        return true;
    }

	// Use this for initialization
	void Start()
    {
        _label = GetComponent<UILabel>();
        _tween = GetComponent<TweenPosition>();
        _panel = NGUITools.FindInParents<UIPanel>(gameObject);
        _transf = transform;

        // Taken before the position is changed, so the resting point stays where the object was
        // placed.
        _displayPosition = _transf.localPosition;

        if (Placement == ENotificationPlacement.BOTTOM)
        {
            // For BOTTOM the start is half a label height below corner 3's (bottom) y. Otherwise it is
            // half a label height above corner 1's (top) y.
            float posy = _panel.localCorners[3].y - _label.localSize.y / 2f;
            _transf.localPosition = new Vector3(_transf.localPosition.x,posy,_transf.localPosition.z);
        }
        else
        {
            // Example: with the panel's top corner at y = 300 and a 40-high label, the start is y
            // = 320.
            float posy = _panel.localCorners[1].y + _label.localSize.y / 2f;
            _transf.localPosition = new Vector3(_transf.localPosition.x,posy,_transf.localPosition.z);
        }

        // Set once. PlayForward slides from the edge to the rest point, and PlayReverse slides
        // back.
        _tween.from = _transf.localPosition;
        _tween.to = _displayPosition;
	}
	
	void Update () {
	
	}
}
