/*
 * Turns two on-screen buttons and device tilt into vehicle inputs. Start hooks press handlers that
 * only set flags. Update ramps throttle and brake toward 1 or 0 from those flags. GetInput reports
 * the ramped values plus a steering value averaged over recent sideways tilt.
 */
using UnityEngine;

public class TiltPlayerInput : PlayerInput {

    public GameObject AccelObject;
    public GameObject BrakeObject;

    protected float _accelValue;
    protected float _brakeValue;
    protected int _steerIdx;
    protected bool _accelActive;
    protected bool _brakeActive;
    /// <summary>
    /// Ring buffer of the last ten tilt samples. _steerIdx only ever grows; the modulo wraps it
    /// when a slot is written.
    /// </summary>
    protected float [] _steerVals = new float[10];

    public override void GetInput( out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput ) {
        throttleInput = 0;
        steerInput = 0;
        brakeInput = 0;		
        handbrakeInput = 0;

        brakeInput += _brakeValue;
        throttleInput += _accelValue;

        //Steering.

        _steerVals[_steerIdx%_steerVals.Length] = Mathf.Clamp(Input.acceleration.x*2, -1, 1);
        _steerIdx++;
        // Each call stores the tilt doubled and clamped to [-1, 1], then averages all ten slots. A
        // sudden tilt of 0.3 gives 0.6, and the average reaches 0.6 only after ten calls.
        float average_steer = 0;
        foreach ( float steer in _steerVals )
            average_steer += steer;
        average_steer /= _steerVals.Length;

        steerInput = average_steer;
    }

    void OnAccelPress(GameObject go, bool state) {
        _accelActive = state;
    }

    void OnBrakePress(GameObject go, bool state) {
        _brakeActive = state;
    }

    public override void Show(bool show) {
        base.Show ( show );

        // Showing the controls clears any held or ramped throttle and brake, so nothing carries
        // over from before.
        if (show) {
            _accelActive = false;
            _accelValue = 0;
            _brakeActive = false;
            _brakeValue = 0;
        }
    }

    protected override void Start() {
        base.Start();

        UIEventListener accel_listener = UIEventListener.Get(AccelObject);
        accel_listener.onPress += OnAccelPress;

        UIEventListener brake_listener = UIEventListener.Get(BrakeObject);
        brake_listener.onPress += OnBrakePress;
    }

    protected override void Update() {
        base.Update();

        if ( !_accelActive ) {
            _accelValue = Mathf.MoveTowards(_accelValue, 0, Time.deltaTime*4);
        } else {
            // Throttle rises at 2 per second, so full after 0.5 s held, but drops at 4 per second.
            // The brake rises more slowly, taking 0.8 s.
            _accelValue = Mathf.MoveTowards(_accelValue, 1, Time.deltaTime*2);
        }

        if ( !_brakeActive ) {
            _brakeValue = Mathf.MoveTowards(_brakeValue, 0, Time.deltaTime*4);
        } else {
            _brakeValue = Mathf.MoveTowards(_brakeValue, 1, Time.deltaTime*1.25f);
        }
    }
		
}
