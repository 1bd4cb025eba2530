/*
 * Extends a menu sheet with a funds display, reward and purchase flows, and a camera snapback when
 * returning to a sheet. Assigning a sheet as another's ReturnSheet saves the current main-camera
 * pose into it. Going back through OnPrevButton flags that sheet to snap, so its next
 * ActivateSheet either seeks its PrevAnim or restores the saved pose. Funds change through a
 * rewarded-video callback or an API response, and both paths end in UpdateFunds, which refreshes
 * the label and replays its scale tween.
 */
using UnityEngine;

public class CTSMenuSheet : MenuSheet
{
	public ShopSheet Shop;
	public UILabel Funds;
	public AddFundsUI AddFunds;
	public GameObject BuyIAP;
	public GameObject Locked;

	public float TransitionTime = 2f;

	private GameObject addCoin, exit;
	private CTSMenuSheet _returnSheet;
	private bool _snapcamera;
	private Vector3 _campos;
	private Quaternion _camrot;

	public override void ActivateSheet() {
		base.ActivateSheet();

		// Skips the funds refresh while WelcomeSheet.gbFirstTime is set.
		if (!WelcomeSheet.gbFirstTime) { 
			UpdateFunds();
		} 

		if (_snapcamera) {
			_snapcamera = false;
			if (PrevAnim != null) {
				PrevAnim.Seek(PrevAnim.animationTime);
			}
			else
			{
				RestoreCamera();
			}
		}

		if (Locked != null) {
			Locked.SetActive(false);
		}

		if (BuyIAP != null) {
			BuyIAP.SetActive(false);
		}
	}

	private void DoBuyAd() {
		var data = new System.Collections.Generic.Dictionary<string, object>();
		data.Add("id", _local.ActiveProfile.ID);
		data.Add("token", _local.Token);
		_api.SendRequest("/ad/", data, OnBuyAdCompleted, null);
	}

	protected void DoBuyIAP(string id) {
		if (!string.IsNullOrEmpty(id)) {
			_manager.Notification.Add("Please wait...", true);
			unibill.Unibiller.initiatePurchase(id);
		}
	}

	protected virtual string GetActiveIAPItem() {
		return string.Empty;
	}

	private void GetRewardBonus () {
		LocalPlayer.Instance().AdConf++;
		LocalPlayer.Instance().Funds += 500;
		UpdateFunds();
	}

	public void MoregameBtn () {
	}

	public void OnAddFundsBtn() {
		CytarenSdk.PlayVideo(GetRewardBonus);
	}

	private void OnBuyAdCompleted(APIResponse r) {
		// success..
		int last = _local.Funds;
		// The message shows the server value minus the local value before overwriting; for
		// example, 1200 returned with 700 held locally shows "500 added!".
		int current = SSTools.GetDictInt("funds",r.Dict);
		// alert the user
		_manager.Notification.Add((current - last).ToString() + " added!", true);
		_local.Funds = SSTools.GetDictInt("funds",r.Dict);
		// update the token
		_local.Token = SSTools.GetDictString("token",r.Dict);
		UpdateFunds();
	}

	public virtual void OnBuyIAPCompleted(APIResponse r) {

	}

	private void OnFundsAdCallback() {
	}

	private void OnFundsIapCallback(object args) {
		// perform the request..
		string id = args as string;
		if (!string.IsNullOrEmpty(id)) {
			DoBuyIAP(id);
		}
	}

	public override void OnNextButton() {
		if (NextAnim != null) {
			// The tween plays only when the manager accepts the sheet change, and the animation's
			// duration is used as the transition time.
			if (_manager.ActivateSheet(NextSheet, false, NextAnim.animationDuration)) {
				if (ReverseNextAnim) {
					NextAnim.PlayReverse();
				} else {
					NextAnim.PlayForward();
				}
			}
		} else {
			_manager.ActivateSheet(NextSheet, false, TransitionTime);
		}
	}

	public void OnOpenShop() {
	}

	public override void OnPrevButton() {

		if (ReturnSheet != null) {
			// The flag is set before activation so the target's ActivateSheet sees it. Clearing
			// ReturnSheet afterwards makes the next back press fall through to PrevSheet.
			ReturnSheet.SnapCamera = true;
			_manager.ActivateSheet(ReturnSheet, true, 0f);
			ReturnSheet = null;
		} else if (PrevAnim_ != null) {
			_manager.ActivateSheet(PrevSheet, false, PrevAnim_.pathTime);
			SheetPathManager._instance.BackRequest = 1;
		} else {
			_manager.ActivateSheet(PrevSheet, false, TransitionTime);
		}
	}

	private void RestoreCamera() {
		Camera.main.transform.position = _campos;
		Camera.main.transform.rotation = _camrot;
	}

	private void SaveCamera() {
		_campos = Camera.main.transform.position;
		_camrot = Camera.main.transform.rotation;
	}

	public void UpdateFunds() {
		if (Funds != null) {
			Funds.text = _local.Funds.ToString();

			// play the animation
			TweenScale sc = Funds.GetComponent<TweenScale>();
			if (sc != null) {
				sc.ResetToBeginning();
				sc.PlayForward();
			}			
		}
	}

	public CTSMenuSheet ReturnSheet {
		get { return _returnSheet; }
		// Setting a sheet here captures the camera pose into that sheet, so it can restore the
		// pose when it is later snapped.
		set { _returnSheet = value; if (value != null) value.SaveCamera(); }
	}

	public bool SnapCamera {
		get { return _snapcamera; }
		set { _snapcamera = value; }
	}
}
