// Stand-in for the CytarenSdk ads/publisher SDK. Plain: no ads are shown; a rewarded video counts as watched at once.
using System;
using UnityEngine;

public class CytarenSdk
{
	static CytarenSdk _instance;

	public static CytarenSdk Instance { get { return _instance ?? (_instance = new CytarenSdk()); } }

	public static void PlayVideo(Action onCompleted)
	{
		Debug.Log("CytarenSdk: video watched");
		onCompleted();
	}

	public static void showToast(string message)
	{
		Debug.Log("CytarenSdk toast: " + message);
	}

	public void ShowInterstitial()
	{
		Debug.Log("CytarenSdk: interstitial");
	}

	public void OnQuitGame()
	{
		Application.Quit();
	}
}
