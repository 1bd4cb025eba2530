/*
 * Fades the menu volume out over one second when the sheet's fade-in starts, then loads the
 * "Levelloader" scene when the fade-in completes.
 */
using UnityEngine;

public class LoadLevelSheet : MenuSheet 
{
    public TweenVolume MenuVolume;


    public override void OnFadeInCompleted()
    {
	    base.OnFadeInCompleted();
        Application.LoadLevel("Levelloader");
    }

    public override void OnFadeInStarted()
    {
        base.OnFadeInStarted();

        MenuVolume.duration = 1f;
        MenuVolume.PlayReverse();
    }
}
