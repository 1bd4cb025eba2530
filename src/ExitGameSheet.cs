/*
 * When this sheet starts fading in, the menu volume tween plays in reverse from the current volume
 * over one second, and the app quits once the fade-in completes.
 */
using UnityEngine;

public class ExitGameSheet : MenuSheet
{
	public TweenVolume MenuVolume;
	
	public override void OnFadeInCompleted ()
	{
		base.OnFadeInCompleted();
		
		Application.Quit();
	}
	
	public override void OnFadeInStarted ()
	{
		base.OnFadeInStarted();
		MenuVolume.to = MenuVolume.audioSource.volume;
		MenuVolume.duration = 1f;
		MenuVolume.PlayReverse();
	}
}
