/*
 * Options menu sheet that copies the local player's settings into sliders and toggle groups and
 * writes the user's changes back. The settings are music and effects volume, input mode, quality,
 * gearbox and traffic. ActivateSheet fills the widgets from the local player. Each change handler
 * updates the player, recolours its toggle and sets a changed flag. When something changed,
 * OnPrevButton applies the quality level, updates the menu music tween and saves.
 */
using UnityEngine;

public class OptionsSheet : MenuSheet {

	// Unity GameObjects
	public UISlider Music;
	public UISlider SoundFx;
	public UIToggle[] PlayerInput;
	public UIToggle[] Quality;
	public UIToggle[] Gearbox;
	public UIToggle Traffic;
	public GameObject Development;

	// Unity Colors
	public Color SelectedColor;
	public Color DeSelectedColor;

	// private internal vars
	private bool _changed;
	private AudioSource _menuAudio;

	/// <summary>
	/// Quality captured on activation, so that OnPrevButton resets the engine quality level only
	/// when the choice differs from it.
	/// </summary>
	private CTSQuality _quality;


	#region Public Methods

	public override void ActivateSheet()  {
		base.ActivateSheet();

		Music.value = _local.MusicVolume;
		SoundFx.value = _local.SoundFxVolume;
		PlayerInput[(int)_local.InputMode].value = true;
		Quality[(int)_local.GameQuality].value = true;
		// eNone has no toggle of its own and is shown on the first toggle, not indexed by its enum
		// value.
		if (_local.Gearbox == GearboxType.eNone) {
			Gearbox[0].value = true;
		} else {
			Gearbox[(int)_local.Gearbox].value = true;
		}

		_quality = _local.GameQuality;
		// The traffic toggle works inverted (see OnTrafficChanged), so the stored flag is negated.
		Traffic.value = !_local.Traffic;

	}

	private AudioSource GetMenuAudio() {
		if (_menuAudio == null) {
			// Found once by object name and cached, so music volume changes can be applied to this
			// source immediately.
			_menuAudio = GameObject.Find("_GameManager_").audio;
		}

		return _menuAudio;
	}

	public void OnGameQualityChanged() {
		// In a toggle group this fires for the toggle switched off as well as the one switched on.
		// Both are recoloured, but only the toggle now on writes its Tag value as the enum and
		// shows its Tag text as a notification.
		if (_sheetVisible) {
			UIToggle toggle = UIToggle.current;
			WidgetHelper wh  = toggle.GetComponent<WidgetHelper>();
			wh.Widgets[0].color = (toggle.value ? SelectedColor : DeSelectedColor);

			if ( toggle.value ) {
				Tag tag = toggle.GetComponent<Tag>();

				_local.GameQuality = (CTSQuality)(tag.IntValue);
				_manager.Notification.Add(tag.StringValue, false);

				_changed = true;
			}
		}
	}

	public void OnGearboxChanged() {
		if (_sheetVisible) {
			UIToggle toggle = UIToggle.current;
			WidgetHelper wh  = toggle.GetComponent<WidgetHelper>();
			wh.Widgets[0].color = (toggle.value ? SelectedColor : DeSelectedColor);

			if ( toggle.value ) {
				Tag tag = toggle.GetComponent<Tag>();

				_local.Gearbox = (GearboxType)(tag.IntValue);
				_manager.Notification.Add(tag.StringValue, false);

				_changed = true;
			}
		}
	}

	public void OnMusicVolumeChanged() {
		if (_sheetVisible) {
			_changed = true;
			_local.MusicVolume = UIProgressBar.current.value;
			GetMenuAudio().volume = _local.MusicVolume;
		}
	}

	public void OnPlayerInputChanged() {
		if (_sheetVisible) {
			UIToggle toggle = UIToggle.current;
			WidgetHelper wh  = toggle.GetComponent<WidgetHelper>();
			wh.Widgets[0].color = (toggle.value ? SelectedColor : DeSelectedColor);

			if ( toggle.value ) {
				Tag tag = toggle.GetComponent<Tag>();

				_local.InputMode = (InputMode)(tag.IntValue);
				_manager.Notification.Add(tag.StringValue, false);

				_changed = true;
			}
		}
	}

	public override void OnPrevButton() {
		base.OnPrevButton();

		if (_changed) {

			if( _quality != _local.GameQuality ){
				// eLow maps to engine quality level 0 and every other choice to level 1; the
				// second argument also applies expensive changes.
				QualitySettings.SetQualityLevel( _local.GameQuality == CTSQuality.eLow ? 0 : 1 , true );
			}

			TweenVolume tv = GetMenuAudio().GetComponent<TweenVolume>();
			if (tv != null) {
				// Later tweens of the menu music then start from the newly chosen volume.
				tv.from = _local.MusicVolume;
			}

			_local.Save(_data);
		}
	}

	public void OnSoundFXVolumeChanged() {
		if (_sheetVisible) {
			_changed = true;
			_local.SoundFxVolume = UIProgressBar.current.value;
		}
	}

	// NOTE: the toggle has an inverted function, i can't change the script execution order.  Therefore the resulting bool has to be inverted.
	public void OnTrafficChanged() {
		if (_sheetVisible) {
			UIToggle toggle = UIToggle.current;
			WidgetHelper wh  = toggle.GetComponent<WidgetHelper>();
			wh.Widgets[0].color = (toggle.value ? SelectedColor : DeSelectedColor);

			_changed = true;
			_local.Traffic = !toggle.value;

			if (_local.Traffic) {
				_manager.Notification.Add("Traffic 'On'", false);
			} else {
				_manager.Notification.Add("Traffic 'Off'", false);
			}
		}
	}

	#endregion

	#region Unity Methods

	protected override void Start() {
		base.Start();
		// The development object is shown only in beta builds.
		Development.SetActive( CTSGlobals.Beta );
	}

	protected override void Update() {
		base.Update();
	}

	#endregion

}
