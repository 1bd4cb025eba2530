/*
 * Measures frame rate about once a second and writes the version to a label, adding current,
 * lowest and highest FPS when ShowStats is on.
 */
using System;
using UnityEngine;

public class PerformanceStats : MonoBehaviour {

	private float _fps;
	/// <summary>
	/// Starts high so that the first real sample becomes the low.
	/// </summary>
	private float _lowfps = 10000.0f;
	private float _highfps;

	private float _startTime;
	private int _startFrames;

	private int _lastFrameCount;
	private float _lastSecond;
	
    public bool ShowStats;
	public UILabel StatsLabel;

	private UILabel _statsLabel;

	#region Public Methods

	private void OnDisable() {
		if (StatsLabel != null) {
			StatsLabel.gameObject.SetActive( false );
		}
	}

	private void OnEnable() {
		if (StatsLabel != null) {
			StatsLabel.gameObject.SetActive( true );
		}
	}

	private void Start() {
		// Sampling begins about five seconds after level load: four seconds of delay plus the
		// one-second interval.
		_lastSecond = Time.timeSinceLevelLoad + 4f;
		// Get current time
		_startTime = Time.realtimeSinceStartup;
		_startFrames = Time.frameCount;

		_statsLabel = StatsLabel;
	}

	private void Update() {
        if (Time.timeSinceLevelLoad - _lastSecond >= 1.0f) {
        	// Frames since the last sample divided by elapsed seconds, rounded to one decimal; 61
        	// frames over 1.02 s gives 59.8.
        	_fps = (float)Math.Round((Time.frameCount - _lastFrameCount) / (Time.timeSinceLevelLoad - _lastSecond),1);
			
            // The first sample only sets the baseline frame count and time; its rate is discarded
            // as zero.
            if (_lastFrameCount == 0) {
				_fps = 0;
            	_lastFrameCount = Time.frameCount;
            	_lastSecond = Time.timeSinceLevelLoad;
            } else {
            
            	_lastFrameCount = Time.frameCount;
            	_lastSecond = Time.timeSinceLevelLoad;

            
				if (_fps > _highfps) {
            		_highfps = _fps;
        		}
 
        		if(_fps < _lowfps) {
            		_lowfps = _fps;
				}
            

				if (ShowStats) {
			        _statsLabel.text = "CTS " + CTSGlobals.VERSION + "\nFPS " + _fps + " | " + _lowfps + " | " + _highfps;
				} else {
					_statsLabel.text = "CTS " + CTSGlobals.VERSION;
				}
			}
		}
	}

	public float Averagefps {
		// Averages over real time since Start, unlike the per-second samples, which use level
		// time.
		get { return ((Time.frameCount - _startFrames) / (Time.realtimeSinceStartup - _startTime)); }
	}

	public float Duration {
		get { return (Time.realtimeSinceStartup - _startTime); }
	}

	public float FPS {
		get { return _fps; }
	}

	public float Highfps {
		get { return _highfps; }
	}

	public float Lowfps {
		get { return _lowfps; }
	}

	#endregion

}
