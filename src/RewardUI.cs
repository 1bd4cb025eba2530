/*
 * End-of-job summary. Show computes the base reward and fuel bonus, counts up the reward, mileage
 * and fuel scrollers, and credits funds and the job count at once. UpdateAdStatus adds any ad
 * bonus to _bonus, which OnRewardCompleted plays as an extra count-up from the base reward. OnOk
 * passes base plus bonus to its callback once, guarded by _done.
 */
using UnityEngine;
using FenveTia;

public class RewardUI : MonoBehaviour
{
	public UILabel AdLbl;

	public ProgressScroller Reward;
	public ProgressScroller Mileage;
	public ProgressScroller Fuel;

	bool _done = false;
	bool _animDone = false;

	private int _baseReward;
	private int _bonus;

	SSTools.Callback _onBonusCallback;

	SSTools.CallbackArg _onOkCallback;

	void Start()
	{
		AdLbl.parent.gameObject.SetActive(true);
	}

	private void Hide()
	{
		TweenAlpha tw = GetComponent<TweenAlpha>();
		tw.SetOnFinished(() => {
			gameObject.SetActive(false);
		});
		tw.PlayReverse();
		
		_done = true;
	}

	public void OnBonus()
	{
		if (_onBonusCallback != null)
		{
			_onBonusCallback();
		}
	}

	public void OnOk()
	{
		if (_done)
			return;
            
		if (_onOkCallback != null)
		{
			_onOkCallback(_baseReward + _bonus);
		}

		Hide();
	}
	
	private void OnRewardCompleted()
	{
		if(_done)
			return;

		// With a bonus pending, the counter is replayed from the base up to base plus bonus, and
		// _bonus is zeroed so the next completion does not repeat it.
		if (_bonus > 0) 
		{
			Reward.ValueBegin = _baseReward;
			Reward.ValueEnd = _bonus + _baseReward;
			_bonus = 0;
			_animDone = false;
			Reward.PlayProgress(OnRewardCompleted);
		}

		_animDone = true;
	}
	
	public void Show(int adValue, bool ads, int reward, int distance, int fuel, SSTools.CallbackArg okCallback, 
	                 SSTools.Callback bonusCallback)
	{
		_done = false;

		// A fuel of 10 gives a bonus of 20, or 40 with traffic.
		_bonus = LocalPlayer.Instance().Traffic ? (int)((fuel * 2) * 2f) : fuel * 2;

		// Integer division rounds odd distances down: 101 gives 100, or 200 with traffic. A light
		// truck then takes 80% of that, giving 160.
		_baseReward = LocalPlayer.Instance().Traffic ? (int)((distance / 2 * 2) * 2f) : distance / 2 * 2;
		_baseReward = LocalPlayer.Instance().IsLightTruck == true ? (int)(_baseReward * 0.8) : _baseReward;
		_animDone = false;

		_onBonusCallback = bonusCallback;
		_onOkCallback = okCallback;


		Reward.ValueBegin = 0;
		Reward.ValueEnd = _baseReward + _bonus ;
		Mileage.ValueBegin = 0;
		Mileage.ValueEnd = distance;
		Fuel.ValueBegin = 0;
		Fuel.ValueEnd = fuel;

		Reward.PlayProgress(OnRewardCompleted);

		Mileage.PlayProgress(null);
		Fuel.PlayProgress(null);

		gameObject.SetActive(true);
		
		AdLbl.text = ads ? "+$" + adValue.ToString() : "Bonus not available!";
		AdLbl.GetComponentInParent<UIButton>().isEnabled = ads;

		TweenAlpha tw = GetComponent<TweenAlpha>();
		tw.onFinished.Clear();
		tw.value = 0;
		tw.PlayForward();

		LocalPlayer.Instance().Jobs ++;
		PlayerPrefs.SetInt("Jobs", LocalPlayer.Instance().Jobs);
		// Funds are credited here with the full starting total, before the player presses OK.
		LocalPlayer.Instance().Funds += Reward.ValueEnd;
		LevelControl.SetCompleteLv();
	}
	
	public void UpdateAdStatus(bool ads, int adValue, bool reward)
	{
		AdLbl.text = ads ? "+$" + adValue.ToString() : "Bonus not available!";
		AdLbl.GetComponentInParent<UIButton>().isEnabled = ads;
		
		if (reward)
		{
			_bonus += adValue;
			
			// If the count-up has already ended, the bonus plays now; otherwise OnRewardCompleted
			// picks it up when the running count-up finishes.
			if(_animDone)
				OnRewardCompleted();
		}
	}
}
