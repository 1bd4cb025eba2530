/*
 * Raises a material's "_Intensity" while the drivetrain is in its first reverse gear, and lowers
 * it back to the baseline otherwise.
 */
using UnityEngine;

public class ReverseLights : MonoBehaviour {
	[HideInInspector]
	public Drivetrain drivetrain;
	
	public Material ReverseMat;
	public float InitialIntensity;
	float startValue;
	float intensityValue;


	void Awake () {
		drivetrain = transform.GetComponent<Drivetrain>();
		// An InitialIntensity of 0 keeps the material's current value as the baseline; any other
		// value is written into the material.
		if (ReverseMat != null && InitialIntensity == 0.0f)
			startValue = ReverseMat.GetFloat("_Intensity");
		else
		{
			startValue = InitialIntensity;
			if (ReverseMat != null)
				ReverseMat.SetFloat("_Intensity", startValue);
		}
	}
	
	void FixedUpdate () {
		if(ReverseMat != null)
		{
			if (drivetrain.firstReverse == drivetrain.gear)
			{
				if(intensityValue < startValue + 1)
				{
					// Changes at 10 units per second, so going from the baseline to baseline + 1
					// takes about 0.1 s.
					intensityValue += Time.deltaTime / 0.1f;
					ReverseMat.SetFloat("_Intensity", intensityValue);
				}
			}
			else
			{
				if (intensityValue>startValue)
				{
					intensityValue-=Time.deltaTime/0.1f;
					ReverseMat.SetFloat("_Intensity", intensityValue);
				}
			}
		}
	}

	public void Initialize(Material mat)
	{
		ReverseMat = mat;
		if (InitialIntensity == 0.0f) 
			intensityValue = mat.GetFloat("_Intensity");
		else
		{
			intensityValue=InitialIntensity;
			ReverseMat.SetFloat("_Intensity", intensityValue);
		}
	}
}
