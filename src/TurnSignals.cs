/*
 * Blinks the left and right indicator materials by cycling their _Intensity shader value, and
 * switches the signal off after a steering round trip. SetDirLights picks the sides and restarts
 * the timing. FixedUpdate then repeats a fade-in, a pause, a fade-out and another pause. It calls
 * the phase callback with true at full brightness and with false when each fade-out starts, and
 * plays the blink sound at each peak.
 */
using UnityEngine;

public class TurnSignals : MonoBehaviour
{
	[HideInInspector]
	public CarController _controller;
    public Material DirLeftMat;
    public Material DirRightMat;
    public AudioClip BlinkAudio;


    /// <summary>
    /// Pause in seconds after each fade completes.
    /// </summary>
    const float DISCARD_TM = 0.2f;
    
    /// <summary>
    /// The arguments are left, right, and whether the lights have just reached full brightness.
    /// </summary>
    System.Action<bool, bool, bool> _phaseCallback;

    public float InitialIntensity = 0.01f;
    float startValue;
    float intensityValue;

    bool _left;
    bool _right;

    bool _onphase = false;

    float _turnStart = 0;
    bool _autooff = false;

    float _phaseTime = 0;
    bool _phaseEventDone = false;

    #region Public

    public void Initialize(Material matL, Material matR)
    {
        DirLeftMat = matL;
        DirRightMat = matR;

        DirLeftMat.SetFloat("_Intensity", intensityValue);
        DirRightMat.SetFloat("_Intensity", intensityValue);
    }

    public bool Left
    {
        get { return _left; }
    }

    public bool Right
    {
        get { return _right; }
    }

    public void SetDirLights(bool left, bool right)
    {
        _left = left;
        _right = right;
        // The steering at switch-on is the reference for the auto-off check, which starts disarmed.
        _turnStart = _controller.steerInput;
        _autooff = false;
        // Setting the phase time to now lets the next fixed step continue the cycle from its
        // current phase at once.
        _phaseTime = Time.time;

		DirLeftMat.SetFloat("_Intensity",InitialIntensity);
		DirRightMat.SetFloat("_Intensity",InitialIntensity);
		
		if (_phaseCallback != null) {
			_phaseCallback(_left, _right, false);
		}
    }

    public void SetSignalsCallback(System.Action<bool, bool, bool> phaseOnCallback)
    {
        _phaseCallback = phaseOnCallback;
    }

    #endregion

    #region Private

    void Awake()
    {
        _controller = GetComponent<CarController>();
		
        startValue = InitialIntensity;
        intensityValue = InitialIntensity;

        DirLeftMat.SetFloat("_Intensity", startValue);
        DirRightMat.SetFloat("_Intensity", startValue);
    }

    void FixedUpdate()
    {
        if (_left || _right)
        {
			if (_onphase) {
				//fade in
				if (_phaseTime < Time.time)
				{
					if (intensityValue < startValue + 1.0f)
					{
						// Intensity rises at 5 units per second, so the 1-unit climb takes about
						// 0.2 s.
						intensityValue += Time.deltaTime * 5;
						if (DirLeftMat != null && _left)
							DirLeftMat.SetFloat("_Intensity", intensityValue);
						if (DirRightMat != null && _right)
							DirRightMat.SetFloat("_Intensity", intensityValue);
					}
					else
					{
						_onphase = false;
						_phaseTime = Time.time + DISCARD_TM;
						if (_phaseCallback != null) {
							_phaseCallback(_left, _right, true);
						}
						_phaseEventDone = false;
                        NGUITools.PlaySound(BlinkAudio, 0.3f);
					}
				}
			}
			else {
				//fade off
				if (_phaseTime < Time.time) {
					// The callback fires only once per off phase, even though this branch runs on
					// every step.
					if (!_phaseEventDone)
					{
						_phaseEventDone = true;
						if (_phaseCallback != null)
						{
							_phaseCallback(_left, _right, false);
						}
					}
					if (intensityValue > startValue)
					{
						intensityValue -= Time.deltaTime * 5;
						if (DirLeftMat != null && _left)
							DirLeftMat.SetFloat("_Intensity", intensityValue);
						if (DirRightMat != null && _right)
							DirRightMat.SetFloat("_Intensity", intensityValue);
					}
					else
					{
						_onphase = true;
						_phaseTime = Time.time + DISCARD_TM;
					}
				}
			}

            if (_left || _right)
            {
                if (!_autooff)
                {
                    // Auto-off example: the signal is switched on at steer 0, turning past 0.4
                    // arms the check, and returning to within 0.2 of 0, such as 0.1, switches both
                    // sides off.
                    if (Mathf.Abs(_turnStart - _controller.steerInput) > 0.4f)
                    {
                        _autooff = true;
                    }
                }
                else
                {
                    if (Mathf.Abs(_turnStart - _controller.steerInput) < 0.2f)
                    {
                        _autooff = false;
                        _left = false;
                        _right = false;
						
                        DirLeftMat.SetFloat("_Intensity", InitialIntensity);
                        DirRightMat.SetFloat("_Intensity", InitialIntensity);
						
						if (_phaseCallback != null) {
							_phaseCallback(_left, _right, false);
						}						
                    }
                }
            }
        }
    }

    #endregion
}
