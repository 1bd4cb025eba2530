/*
 * Each frame, turns the reflection, glow, motion blur and color correction components off below
 * quality level 3 and on from level 3 up, skipping any that are unassigned.
 */
using UnityEngine;

public class EffectController : MonoBehaviour
{
	public Generate2DReflection generate2dReflection;
	public GlowEffectThreshold glowEffect;
	public MotionBlurEdge motionBlur;
	public ColorCorrectionEffect colorCorrection;
	
	void Update ()
	{
		// The check runs in every Update, so a change of quality level takes effect on the next
		// frame.
		if(QualitySettings.GetQualityLevel() < 3)
		{
			if(generate2dReflection != null)
				generate2dReflection.enabled = false;
			if(glowEffect != null)
				glowEffect.enabled = false;
			if(motionBlur != null)
				motionBlur.enabled = false;
			if(colorCorrection != null)
				colorCorrection.enabled = false;
		}
		else
		{
			if(generate2dReflection != null)
				generate2dReflection.enabled = true;
			if(glowEffect != null)
				glowEffect.enabled = true;
			if(motionBlur != null)
				motionBlur.enabled = true;
			if(colorCorrection != null)
				colorCorrection.enabled = true;
		}
	}
}
