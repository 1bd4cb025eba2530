/*
 * Menu sheet where the player picks a steering input mode and a gearbox type from toggle groups,
 * then moves on to loading the world level. Each toggle's Tag holds the enum value in IntValue and
 * the label text in StringValue. Choices go into _local and are saved on Next only if one changed.
 */
using UnityEngine;

public class ControlsSheet : MenuSheet
{
    public UIToggle[]   PlayerInput;
    public UIToggle[]   Gearbox;
    public Color        SelectedColor;
    public Color        DeSelectedColor;
    public UILabel      SteeringLbl;
    public UILabel      GearboxLbl;

    public AudioClip    StartEngine;
    public MenuSheet    Loadlevel;
    
    private bool        _changed;
    
    public override void ActivateSheet()
    {
        base.ActivateSheet();
        
        // Indexes the toggle array by the enum value, so PlayerInput must be ordered to match
        // InputMode.
        PlayerInput[(int)_local.InputMode].value = true;

        Tag t = PlayerInput[(int)_local.InputMode].gameObject.GetComponent<Tag>();
        SteeringLbl.text = t.StringValue;

        // A stored value of no gearbox becomes automatic before its toggle is selected.
        if (_local.Gearbox == GearboxType.eNone) {
            _local.Gearbox = GearboxType.eAutomatic;
        }
        Gearbox[(int)_local.Gearbox].value = true;
        t = Gearbox[(int)_local.Gearbox].gameObject.GetComponent<Tag>();
        GearboxLbl.text = t.StringValue;
    }
    
    public void OnGearboxChanged()
    {
        // Toggle callbacks are ignored while the sheet is not visible.
        if (_sheetVisible) {
            // Recolors the toggle on every change, whether it turns on or off.
            UIToggle.current.gameObject.GetComponent<WidgetHelper>().Widgets[0].color = UIToggle.current.value ? SelectedColor : DeSelectedColor;
            
            // Only a toggle turning on updates the setting and its label.
            if (UIToggle.current.value) {
                Tag t = UIToggle.current.gameObject.GetComponent<Tag>();
                _local.Gearbox = (GearboxType)t.IntValue;
                GearboxLbl.text = t.StringValue;
                _changed = true;
            }
        }
    }
    
    public override void OnNextButton()
    {
        if (_changed) {
            _local.Save(_data);
        }
        NGUITools.PlaySound(StartEngine, 0.5f);
        // Sets the level to load before switching to the loading sheet.
        CTSGlobals.NextLevelName = "IW_World";
        _manager.ActivateSheet(Loadlevel, false, 0.0f);
    }

    public void OnPlayerInputChanged()
    {
        if (_sheetVisible) {
            UIToggle.current.gameObject.GetComponent<WidgetHelper>().Widgets[0].color = UIToggle.current.value ? SelectedColor : DeSelectedColor;
            
            if (UIToggle.current.value) {
                Tag t = UIToggle.current.gameObject.GetComponent<Tag>();
                _local.InputMode = (InputMode)t.IntValue;
                SteeringLbl.text = t.StringValue;
                _changed = true;
            }
        }
    }
}
