/*
 * Abstract on-screen vehicle control panel: subclasses supply throttle, brake, steering and
 * handbrake through GetInput, while this base forwards NGUI button presses to stored delegates and
 * mirrors drivetrain gear state back onto the widgets. BindCallbacks and the GearboxAction
 * property fill the delegates, and each button handler calls its delegate only if it is set.
 * SetGear does nothing until SetGearbox has stored the Drivetrain, shown one gearbox panel,
 * counted the forward ratios and, for the clutch panel, laid out the gear buttons. Update and the
 * ShowClutchWarning coroutine share _clutchWarningTime to flash the current gear label while the
 * drivetrain reports burnClutch.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// Base class for mobile device inputs
/// </summary>
public abstract class PlayerInput : MonoBehaviour
{
    #region UI objects

    public GameObject DirLeft;
    public GameObject DirRight;
    public GameObject Horn;
    public GameObject[] Gearboxes;  /// 0 - Auto, 1 - SemiAuto, 2 - Clutch
    /// <summary>
    /// Every index but the last is a forward slot in a scrolling window of gears, and index 5 is
    /// the reverse button, so the array needs at least six entries.
    /// </summary>
    public GameObject[] Gears;      /// Manual gear controls
    public GameObject SemiautoDrive;
    public GameObject SemiautoReverse;

    #endregion


    #region Protected variables

    protected SSTools.Callback _doorsAction;
    protected SSTools.Callback _DirLeftAction;
    protected SSTools.Callback _DirRightAction;
    protected SSTools.CallbackArg _HornAction;
    protected System.Action<bool, int> _GearboxAction;
    /// <summary>
    /// Drivetrain gear index last shown; -1 until SetGear first stores a gear.
    /// </summary>
    private int _gear = -1;
    /// <summary>
    /// Zero-based forward gear shown in slot 0; it moves in steps of 2 as the window scrolls.
    /// </summary>
    private int _uigearstart;
    private int _maxgears;
    private Drivetrain _drivetrain;
    /// <summary>
    /// Warning state: -1 idle, a positive value is the Time.time deadline, and 0 means the flashing
    /// coroutine is running.
    /// </summary>
    private float _clutchWarningTime = -1;

    #endregion


    #region Public properties

    public int Gear { get { return _gear; } }
    /// <summary>
    /// Receives (false, 1) from the drive button, (false, -1) from reverse, and (true, drivetrain
    /// gear index) from the manual gear buttons.
    /// </summary>
    public System.Action<bool, int> GearboxAction { get { return _GearboxAction; } set { _GearboxAction = value; } }

    #endregion
    

    #region Public methods

    /// <summary>
    /// Binds action callbacks.
    /// </summary>
    public virtual void BindCallbacks(SSTools.Callback dirleft, SSTools.Callback dirright, SSTools.CallbackArg horn)
    {
        _DirLeftAction = dirleft;
        _DirRightAction = dirright;
        _HornAction = horn;
    }

    /// <summary>
    /// Get mobile device inputs
    /// </summary>
    public abstract void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput);

    /// <summary>
    /// UI left button.
    /// </summary>
    public void OnDirLeft()
    {
        if (_DirLeftAction != null)
            _DirLeftAction();
    }

    /// <summary>
    /// UI right button.
    /// </summary>
    public void OnDirRight()
    {
        if (_DirRightAction != null)
            _DirRightAction();
    }

    /// <summary>
    /// UI drive button.
    /// </summary>
    public void OnDrive()
    {
        if (_GearboxAction != null)
            _GearboxAction(false, 1);
    }

    /// <summary>
    /// UI gear buttons.
    /// </summary>
    public void OnGear()
    {
        // The pressed button's Tag holds a zero-based forward gear set by UpdateGears, or a
        // negative value for reverse; adding drivetrain.first turns it into a drivetrain index, so
        // tag 2 with first at 2 sends gear 4.
        var tag = UIButton.current.GetComponent<Tag>();
        if (tag != null && _GearboxAction != null)
        {
            if (tag.IntValue < 0)
                _GearboxAction(true, _drivetrain.firstReverse);
            else
                _GearboxAction(true, tag.IntValue + _drivetrain.first);
        }
    }

    /// <summary>
    /// Horn.
    /// </summary>
    private void OnHornPress(GameObject go, bool state)
    {
        if (_HornAction != null)
            _HornAction(state);
    }

    /// <summary>
    /// Reverse button.
    /// </summary>
    public void OnReverse()
    {
        if (_GearboxAction != null)
            _GearboxAction(false, -1);
    }

    /// <summary>
    /// left and right pick which indicator follows on (green) or off (white); the side not picked
    /// is reset to white, and hidden or missing indicators are skipped.
    /// </summary>
    public void SetDirLights(bool left, bool right, bool on)
    {
        if (DirLeft != null && DirLeft.activeSelf)
        {
            if (left)
            {
                if (on)
                    DirLeft.GetComponent<UISprite>().color = Color.green;
                else
                    DirLeft.GetComponent<UISprite>().color = Color.white;
            }
            else    // cancel
            {
                DirLeft.GetComponent<UISprite>().color = Color.white;
            }
        }
        if (DirRight != null && DirRight.activeSelf)
        {
            if (right)
            {
                if (on)
                    DirRight.GetComponent<UISprite>().color = Color.green;
                else
                    DirRight.GetComponent<UISprite>().color = Color.white;
            }
            else    // cancel
            {
                DirRight.GetComponent<UISprite>().color = Color.white;
            }
        }
    }

    /// <summary>
    /// Neutral is ignored, so the last highlighted gear stays lit; only the semi-automatic and
    /// clutch panels need UI updates, any other panel just records the gear.
    /// </summary>
    public void SetGear(int gear)
    {
        if (_drivetrain != null && gear != _drivetrain.neutral)
        {
            if (Gearboxes == null)
                return;
            if (Gearboxes[(int)GearboxType.eSemiAutomatic].activeSelf)
            {
                if (gear != _drivetrain.firstReverse)
                {
                    EnableGearObject(SemiautoDrive, true);
                    EnableGearObject(SemiautoReverse, false);
                    // Gears above first get a number, so with first at 2, gear 4 shows "D3" and
                    // gear 2 shows "D".
                    if (gear > _drivetrain.first)
                        SemiautoDrive.GetComponentInChildren<UILabel>().text = "D" + (gear - _drivetrain.first + 1);
                    else
                        SemiautoDrive.GetComponentInChildren<UILabel>().text = "D";
                }
                else
                {
                    EnableGearObject(SemiautoDrive, false);
                    EnableGearObject(SemiautoReverse, true);
                }
                _gear = gear;
            }
            else if (Gearboxes[(int)GearboxType.eClutch].activeSelf)
            {
                // Slot of the previously shown gear, taken from the window before it can move so
                // that its highlight can be cleared.
                var uigear = _gear - _drivetrain.first - _uigearstart;
                if (gear == _drivetrain.firstReverse)
                {
                    if (_gear >= _drivetrain.first)
                        EnableGearObject(Gears[uigear], false);
                    // Reverse resets the window to the first forward gear; UpdateGears lights slot
                    // 0, which is then switched off so only the reverse button stays lit.
                    _uigearstart = 0;
                    UpdateGears(_drivetrain.first);
                    EnableGearObject(Gears[0], false);
                    EnableGearObject(Gears[5], true);
                    _gear = gear;
                }
                else
                {
                    var igear = gear - _drivetrain.first;
                    var xgear = igear - _uigearstart;
                    if (igear >= 0)
                    {
                        // If we jump to a gear left of the first...
                        if (xgear < 0)
                        {
                            xgear = 0;
                            _uigearstart = 0;
                            UpdateGears(gear);
                        }

                        // Pair indices: the window scrolls forward when the new gear reaches the
                        // pair two beyond the window start, and back when it lands in the window's
                        // first pair.
                        var igp = igear / 2;
                        var uip = _uigearstart / 2;
                        var uii = uip + 2;

                        // Clears the old highlight, on the reverse button if the previous gear was
                        // reverse, otherwise on its forward slot.
                        if (_gear >= 0)
                        {
                            if (_gear == _drivetrain.firstReverse)
                                EnableGearObject(Gears[5], false);
                            else
                                EnableGearObject(Gears[uigear], false);
                        }
                        _gear = gear;
                        // With 8 forward gears and the window at 0, picking zero-based gear 4
                        // gives pair 2, so the window moves to 2 and gear 4 lands in slot 2; from
                        // window 2, picking gear 2 or 3 moves it back to 0. Forward scrolling
                        // stops once the window's five slots reach the last gear.
                        if (igp == uii)
                        {
                            if (igear < _maxgears && _uigearstart + 5 < _maxgears)
                            {
                                _uigearstart += 2;
                                UpdateGears(_gear);
                            }
                        }
                        else if (igp == uip && igear > 0 && _uigearstart > 0)
                        {
                            _uigearstart -= 2;
                            UpdateGears(_gear);
                        }

                        // Recomputed because the window start may have changed above.
                        xgear = igear - _uigearstart;
                        EnableGearObject(Gears[xgear], true);
                    }
                }
            }
            else
                _gear = gear;
        }
    }

    private void EnableGearObject(GameObject go, bool enable)
    {
        go.GetComponentInChildren<UILabel>().color = enable ? Color.green : Color.white;
        go.GetComponent<UIButton>().normalSprite = enable ? "6_qianjin" : "6_qianjin";
    }

    /// <summary>
    /// Must be called before SetGear or OnGear, which read the stored drivetrain.
    /// </summary>
    public void SetGearbox(int box, Drivetrain drive)
    {
        _drivetrain = drive;
        if (Gearboxes != null)
        {
            for (int i = 0; i < Gearboxes.Length; i++)
            {
                if (Gearboxes[i] != null)
                    Gearboxes[i].SetActive(i == box);
            }
            // Forward gears are the positive ratios, so ratios of -3, 0, 3, 2, 1 give 3.
            _maxgears = 0;
            foreach (float ratio in drive.gearRatios)
            {
                if (ratio > 0)
                    _maxgears++;
            }
            if (box == (int)GearboxType.eClutch)
                UpdateGears(_drivetrain.first);
        }
    }

    /// <summary>
    /// Toggling the GameObject also drives the OnEnable and OnDisable overrides.
    /// </summary>
    public virtual void Show(bool show)
    {
        gameObject.SetActive(show);
    }

    /// <summary>
    /// Resolves the label slot once, from the window at start, then flashes it ten times at 0.1 s,
    /// ending green; the 0.5 s pause before clearing the state keeps a new warning from starting
    /// straight away.
    /// </summary>
    private IEnumerator ShowClutchWarning(int gear)
    {
        var gearidx = gear - _drivetrain.first;
        var uigear = gearidx - _uigearstart;
        var lbl = Gears[uigear].GetComponentInChildren<UILabel>();
        for (int i = 0; i < 10; i++)
        {
            // Leaving the gear stops flashing and re-arms the warning at once.
            if (_gear != gear)
            {   // Gear changed, dismiss hint
                _clutchWarningTime = -1;
                yield break;
            }
            lbl.color = i % 2 == 1 ? Color.green : Color.red;
            yield return new WaitForSeconds(0.1f);
        }
        yield return new WaitForSeconds(0.5f);
        _clutchWarningTime = -1;
    }

    public void ShowDirections(bool show)
    {
        if (DirRight != null)
            DirRight.SetActive(show);

        if (DirLeft != null)
            DirLeft.SetActive(show);
    }

    public void ShowHorn(bool show)
    {
        if (Horn != null)
            Horn.SetActive(show);
    }
    #endregion

    #region Unity methods
    
    protected virtual void OnDisable()
    {
    }

    protected virtual void OnEnable()
    {
    }
    
    /// <summary>
    /// Horn uses press and release, so it is wired to onPress rather than a click handler.
    /// </summary>
    protected virtual void Start ()
    {
        if (Horn != null)
            UIEventListener.Get(Horn).onPress += OnHornPress;
    }

    /// <summary>
    /// Applies only above the first forward gear; any other gear or clutch state resets the warning
    /// to idle.
    /// </summary>
    protected virtual void Update()
    {
        // If a second passes without changing gears...
        if (_drivetrain != null && _gear > _drivetrain.first && _drivetrain.burnClutch)
        {
            // The first qualifying frame sets a deadline one second ahead; once it passes, the
            // state drops to 0 so only one coroutine starts until that coroutine returns it to -1.
            if (_clutchWarningTime == -1)
                _clutchWarningTime = Time.time + 1;
            else if (_clutchWarningTime > 0 && _clutchWarningTime < Time.time)
            {
                _clutchWarningTime = 0;
                StartCoroutine(ShowClutchWarning(_gear));
            }
        }
        else
            _clutchWarningTime = -1;
    }

    #endregion

    /// <summary>
    /// Relabels the forward slots for the current window and highlights the slot for gear, plus the
    /// reverse button if gear is reverse.
    /// </summary>
    private void UpdateGears(int gear)
    {
        var uigear = gear - _drivetrain.first - _uigearstart;
        for (int i = 0; i < Gears.Length - 1; i++)
        {
            var go = Gears[i];
            var label = go.GetComponentInChildren<UILabel>();
            var tag = go.GetComponent<Tag>();

            // Labels are one-based and tags zero-based; with 6 forward gears and the window at 2,
            // slots 0 to 3 show 3 to 6, and slot 4 is blanked with its collider disabled so it
            // cannot be pressed.
            if (_uigearstart + i < _maxgears)
            {
                label.text = (_uigearstart + i + 1).ToString();
                tag.IntValue = _uigearstart + i;
                EnableGearObject(go, uigear == i);
                go.collider.enabled = true;
            }
            else
            {
                label.text = string.Empty;
                tag.IntValue = 0;
                EnableGearObject(go, false);
                go.collider.enabled = false;
            }
        }
        EnableGearObject(Gears[5], gear == _drivetrain.firstReverse);
    }
}
