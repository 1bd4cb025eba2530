/*
 * Runs a fuel purchase window. Show stores tank capacity, current fuel, price and an ad money
 * value, sets the slider to the current level and fades the window in. The player drags the slider
 * and then pays with money, takes a preset ad amount (the first press previews it, a second press
 * plays a video that ends in OnBuyAds), or cancels. Each purchase is handed to a WelcomeSheet if
 * one is assigned. Otherwise the player's fuel, PlayerPrefs and the game manager are updated
 * directly. Hide sets _done, which blocks further actions until the next Show.
 */
using System;
using UnityEngine;

public class BuyFuelUI : MonoBehaviour
{
	public UILabel Liters;
	public UILabel Price;
	public UISlider Tank;
    public UILabel PayAdsLbl; 

	public WelcomeSheet welcomesheet_;
	public GameMenuHelper gameMenuHelper_;

	private float _fuelPrice = 1;
	private float _tankCapacity;
	private float _currentAmount;
	private int _adValue;
	private bool _adValuesActive;
	/// <summary>
	/// Set by Hide and cleared by Show. The buy, ad and cancel handlers do nothing while it is
	/// true.
	/// </summary>
	private bool _done;

	private SSTools.CallbackArg _onBuyCallback;
	private SSTools.CallbackArg _onAdsCallback;
	private SSTools.Callback _onCancelCallback;

	void Start ()
	{
        PayAdsLbl.parent.gameObject.SetActive(true); 
	}

	private void Hide ()
	{
		TweenAlpha ta = GetComponent<TweenAlpha> ();
		// Deactivates the object only after the reverse fade ends, so the window fades out before
		// it disappears.
		ta.SetOnFinished (delegate() {
			gameObject.SetActive (false);
		});
		ta.PlayReverse ();

		_done = true;
	}
	
	private void OnBuyAds ()
	{
        // ++ ad conf
        LocalPlayer.Instance().AdConf += 1;
        // The ad counter above rises before this check, so it counts a finished video even after
        // the window is done.
        if (!_done)
        {
            // AD BONUS
            // Dont save funds - just fuel!
            float newAmount = Tank.value * _tankCapacity;
            // Example: capacity 50, slider 0.8 and current 30 give newAmount 40 and toBuy 10. No
            // funds are charged here, so BuyFuel gets a cost of 0.
            int toBuy = Mathf.RoundToInt(newAmount - _currentAmount);
            if (welcomesheet_ != null)
            {
                welcomesheet_.OnAdFuelCallback(toBuy);
            }
            else
            {
                LocalPlayer.Instance().Fuel = (int)newAmount;
                PlayerPrefs.SetInt("Fuel", (int)newAmount);
                (GameManager.Instance() as CTSGameManager).BuyFuel(0, toBuy);
            }
            // now hide the window
            Hide();
        }
	}

	public void OnBuyCancel ()
	{
		if (!_done)
		{
			Hide ();

			if (_onCancelCallback != null) {
				_onCancelCallback ();
			}
		}
	}
	
	public void OnBuyMoney ()
	{
		if (!_done) 
		{
            // Amount to buy = new - old fuel Capacity X value (0 - 1 float, select by user)
			float newAmount = Tank.value * _tankCapacity;
			int toBuy = Mathf.RoundToInt(newAmount - _currentAmount);
			// A rounded amount of zero buys nothing and leaves the window open.
			if (toBuy != 0) 
			{
                if (welcomesheet_ != null)
                {
                    // OnBuyFuelCallback
                    welcomesheet_.OnBuyFuelCallback(toBuy, _tankCapacity, _fuelPrice);
                }
                else
                {
                    // The purchase goes through only if at least 1 unit of funds remains after
                    // paying; the cast truncates. For example, funds 100, toBuy 20 and price 4.5
                    // leave 10, which passes. Funds 10 with a cost of 9.5 leave 0.5, which becomes
                    // 0 and fails. The window hides either way.
                    int restFunds = (int)(LocalPlayer.Instance().Funds - toBuy * _fuelPrice);
                    if (restFunds >= 1)
                    {
                        // add fuel ++
                        _currentAmount = LocalPlayer.Instance().Fuel = (int)newAmount;
                        PlayerPrefs.SetInt("Fuel", (int)newAmount);
                        (GameManager.Instance() as CTSGameManager).BuyFuel(toBuy * _fuelPrice, toBuy);
                    }
                }
                // hide Window    
                Hide();
			}
		}
	}
	
	public void OnFuelAmountChanged ()
	{
		float fuelAmount = UIProgressBar.current.value * _tankCapacity;
		float remainingFuel = fuelAmount - _currentAmount;

		// Any slider move drops the ad preview, so the next SetAdsValues press reapplies the
		// preset instead of playing a video.
		if (_adValuesActive)
		{
			_adValuesActive = false;
            PayAdsLbl.text = "Ad"; 
		}

		// The slider cannot go below the fuel already in the tank, so it is pushed back to the
		// current level.
		if (fuelAmount < _currentAmount) 
		{
			UIProgressBar.current.value = _currentAmount / _tankCapacity;
		}
		else
		{
			Liters.text = Math.Round (remainingFuel, 2).ToString ();
			Price.text = "$" + Math.Round(remainingFuel * _fuelPrice, 2).ToString();
		}
	}

	public void SetAdsValues ()
	{
		// This is a two-step button. The first press previews the ad amount; a second press, with
		// no slider move in between, plays the video.
		if (_adValuesActive)
		{
			CytarenSdk.PlayVideo(OnBuyAds); 
		}
		else
		{
			// Converts the ad money value into fuel: current 30, adValue 20 and price 2 give 40.
			// This is float division because _fuelPrice is a float.
			float amount = _currentAmount + _adValue / _fuelPrice;

			Tank.value = amount / _tankCapacity;

			Liters.text = Math.Round (_tankCapacity * Tank.value - _currentAmount, 2).ToString ();
			Price.text = "$" + Math.Round((_tankCapacity * Tank.value - _currentAmount) * _fuelPrice, 2).ToString();

			_adValuesActive = true;
            PayAdsLbl.text = "Add Fuel"; 
		}
	}

    public void Show(float tankCapacity, float currentAmount,  float fuelPrice,   int adValue,     bool ads,
                            SSTools.CallbackArg buyMoneyCallback, SSTools.CallbackArg buyAdsCallback, SSTools.Callback cancelCallback)
	{
		_done = false;

		_tankCapacity = tankCapacity;
		_currentAmount = currentAmount;
		_fuelPrice = fuelPrice;
		_adValue = adValue;
		_onBuyCallback = buyMoneyCallback;
		_onAdsCallback = buyAdsCallback;
		_onCancelCallback = cancelCallback;
		_adValuesActive = false;
		
		// The slider is set as a fraction of capacity, so a zero capacity would give a non-finite
		// value.
		Tank.value = currentAmount / tankCapacity;
		Liters.text = "0.00";
		Price.text = "$0.00";

		gameObject.SetActive (true);

        PayAdsLbl.text = "Free Fuel"; 

        TweenAlpha ta = GetComponent<TweenAlpha>();
		// Removes the deactivate handler left by Hide, so a reused window is not switched off when
		// the fade-in finishes.
		ta.onFinished.Clear ();
		ta.value = 0;
		ta.PlayForward ();
	}

    /// <summary>
    /// Works like the other Show but stores no callbacks. Callbacks from an earlier Show stay in
    /// place, so OnBuyCancel may still invoke one.
    /// </summary>
    public void  Show(float tankCapacity, float currentAmount, float fuelPrice,   int adValue,     bool ads)
    {
        _done = false;

        _tankCapacity = tankCapacity;
        _currentAmount = currentAmount;
        _fuelPrice = fuelPrice;
        _adValue = adValue;

        _adValuesActive = false;
        Tank.value = currentAmount / tankCapacity;
        Liters.text = "0.00";
        Price.text = "$0.00";

        gameObject.SetActive(true);

        PayAdsLbl.text = "Free Fuel";

        TweenAlpha ta = GetComponent<TweenAlpha>();
        ta.onFinished.Clear();
        ta.value = 0;
        ta.PlayForward();
    }

}
