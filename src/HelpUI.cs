/*
 * Runs a help dialog with a paid option and a free option: Show stores three callbacks, fills the
 * labels and fades the panel in. The first button handler to fire runs its callback and fades the
 * panel out, and _done ignores later clicks until the next Show.
 */
using UnityEngine;

public class HelpUI : MonoBehaviour {

    public UILabel PayLbl;
    public UILabel AdLbl;
    private bool _done = false;
    SSTools.Callback _onBuyCallback;
    SSTools.Callback _onAdsCallback;
    SSTools.Callback _onCancelCallback;
	void Start () {
        AdLbl.parent.gameObject.SetActive(true);
	}

    void Hide()
    {
        // The panel is deactivated only when the reverse fade ends. _done is set at once, so
        // clicks during the fade-out do nothing.
        var tta = GetComponent<TweenAlpha>(); 
        tta.SetOnFinished(() => { gameObject.SetActive(false); });
        tta.PlayReverse();
        _done = true;
    }

    public void OnBuyAds()
    {
        if (!_done)
        {
            _onAdsCallback();
            Hide();
        }
    }

    public void OnBuyCancel()
    {
        if (!_done)
        {
            Hide();
            _onCancelCallback();
        }
    }

    public void OnBuyMoney()
    {
        if (!_done)
        {
            if (_onBuyCallback != null) _onBuyCallback();
            Hide();
        }
    }

    public void Show(int adValue, bool ads, SSTools.Callback buyMoneyCallback, SSTools.Callback buyAdsCallback,
        SSTools.Callback cancelCallback)
    {
        // The ads argument is replaced here, so the free button is enabled only when AdConf is
        // above zero.
        ads = LocalPlayer.Instance().AdConf > 0;
        _done = false;
        _onBuyCallback = buyMoneyCallback;
        _onAdsCallback = buyAdsCallback;
        _onCancelCallback = cancelCallback;
        gameObject.SetActive(true);
        PayLbl.text = "Pay $" + adValue;
        AdLbl.text = "Free Help!";
            AdLbl.GetComponentInParent<UIButton>().isEnabled = ads;
        var tta = GetComponent<TweenAlpha>();
        // Clearing onFinished removes a deactivate handler left by an earlier Hide, so a fade-out
        // still running cannot hide the new panel. The fade-in then restarts from zero.
        tta.onFinished.Clear();
        tta.value = 0;
        tta.PlayForward();
    }

    public void Show(SSTools.Callback buyMoneyCallback, SSTools.Callback buyAdsCallback, SSTools.Callback cancelCallback)
    {
        // The price comes from the player's AdValue, and this overload leaves the free button's
        // enabled state as it was.
        var val = LocalPlayer.Instance().AdValue;
        _done = false;
        _onBuyCallback = buyMoneyCallback;
        _onAdsCallback = buyAdsCallback;
        _onCancelCallback = cancelCallback;
        gameObject.SetActive(true);
        PayLbl.text = "Pay $" + val;
        AdLbl.text = "Free Help!";
        var tta = GetComponent<TweenAlpha>();
        tta.onFinished.Clear();
        tta.value = 0;
        tta.PlayForward();
    }
}
