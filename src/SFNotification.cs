/*
 * Queues notification texts and shows them one at a time in a label over a background sprite,
 * coloured by kind (success, warning or error). A non-null _timer marks a message as on screen.
 * While it is set, new messages only wait in the queue. ShowMessage takes the head of the queue,
 * fades the panel in with TweenAlpha and schedules HideMessage for five seconds later. HideMessage
 * fades out and, when the fade ends, tries ShowMessage again or deactivates the object.
 */
using System;
using UnityEngine;

public class SFNotification : MonoBehaviour
{
    /// <summary>
    /// Holds one queued text and its kind: 0 is success, 1 is warning, and any other value gets the
    /// error colours.
    /// </summary>
    private class SFMessage
    {
        private string _text;

        public string Text
        {
            get { return _text; }
        }

        private int _type;

        public int Type
        {
            get { return _type; }
        }

        public SFMessage(string text, int type)
        {
            _text = text;
            _type = type;
        }
    }

    public Color SuccessLabel;
    public Color SuccessBack;

    public Color WarningLabel;
    public Color WarningBack;

    public Color ErrorLabel;
    public Color ErrorBack;

    public UILabel _label;

    private UISprite _back;

    private vp_Timer _timer;
    /// <summary>
    /// FIFO queue: new entries are appended, and ShowMessage removes index 0.
    /// </summary>
    private BetterList<SFMessage> _messages = new BetterList<SFMessage>();
    private TweenAlpha _twalpha;

    private void Awake()
    {
        _back = GetComponent<UISprite>();
        _twalpha = GetComponent<TweenAlpha>();
    }

    public void CancelActiveMessage(bool clearQueue = true)
    {
        if (_timer != null)
        {
            _timer.Cancel();
            _timer = null;
            HideMessage();
        }

        // The queue is cleared after HideMessage has attached its fade-out callback, so when the
        // fade ends that callback finds nothing queued and deactivates the object.
        if (clearQueue)
        {
            _messages.Clear();
        }
    }

    private void HideMessage()
    {
        // Runs when the reverse fade ends. ShowMessage clears onFinished before fading in, so this
        // callback never fires at the end of a fade-in.
        _twalpha.onFinished.Add(new EventDelegate(delegate ()
        {
            if (!ShowMessage())
            {
                gameObject.SetActive(false);
            }
        }));
        _twalpha.PlayReverse();
    }

    public void ShowError(string text)
    {
        _messages.Add(new SFMessage(text, 2));
        ShowMessage();
    }

    private bool ShowMessage()
    {
        // When a message is already showing, the new entry just stays queued and true is returned.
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
            SFMessage message = _messages[0];
            _messages.RemoveAt(0);
            gameObject.SetActive(true);
            _label.text = message.Text;
            // Example: Type 1 picks WarningLabel and WarningBack, and Type 2 or any other value
            // besides 0 and 1 picks the error pair.
            _label.color = message.Type == 0 ? SuccessLabel : message.Type == 1 ? WarningLabel : ErrorLabel;
            _back.color = message.Type == 0 ? SuccessBack : message.Type == 1 ? WarningBack : ErrorBack;
            _twalpha.onFinished.Clear();
            _twalpha.PlayForward();
        }
        return true;
    }

    public void ShowSuccess(string text)
    {
        _messages.Add(new SFMessage(text, 0));
        ShowMessage();
    }

    public void ShowWarning(string text)
    {
        _messages.Add(new SFMessage(text, 1));
        ShowMessage();
    }
}
