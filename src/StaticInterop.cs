using System;
using System.Security.Cryptography;
using UnityEngine;

using EasyRoads3D;
using Random = UnityEngine.Random;
using UnityEngine.UI;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class StaticInterop {
    public static StaticInterop.CallbackArg0 _onBannerAdClosed;
    public static StaticInterop.CallbackArg0 _onBannerAdReady;
    public static StaticInterop.CallbackArg0 _onMainAdClosed;
    public static StaticInterop.CallbackArg0 _onMainAdNavigated;
    public static StaticInterop.CallbackArg0 _onMainAdReady;

    public static void CallDestroyBannerAd()
    {
    }

    public static void CallDestroyMainAd()
    {
    }

    public static void CallHideBannerAd()
    {
    }

    public static void CallLoadBannerAd()
    {
    }

    public static void CallLoadMainAd()
    {
    }
    
    public static void CallOpenFacebookProfile()
    {
    }
    
    public static void CallShowBannerAd()
    {
    }

    public static void CallShowDetailStorePage()
    {
    }
    
    public static void CallShowMainAd()
    {
    }

    public static void ClearBannerAds()
    {
        _onBannerAdClosed = null;
        _onBannerAdReady = null;
    }

    public static void ClearMainAds()
    {
        _onMainAdNavigated = null;
        _onMainAdClosed = null;
        _onMainAdReady = null;
    }

    public static void HandleBannerClosed(object sender, System.EventArgs args)
    {
        UnityOnBannerAdClosed();
    }

    public static void HandleBannerLoaded(object sender, System.EventArgs args)
    {
        UnityOnBannerAdReady();
    }

    public static void HandleInterstitialClosed(object sender, System.EventArgs args)
    {
        UnityOnMainAdClosed();
    }

    public static void HandleInterstitialLeftApplication(object sender, System.EventArgs args)
    {
        UnityOnMainAdNavigated();
    }

    public static void HandleInterstitialLoaded(object sender, System.EventArgs args)
    {
        UnityOnMainAdReady();
    }

    public static void UnityOnBannerAdClosed()
    {
        if (_onBannerAdClosed != null)
        {
            _onBannerAdClosed();
        }
    }

    public static void UnityOnBannerAdReady()
    {
        if (_onBannerAdReady != null)
        {
            _onBannerAdReady();
        }
    }

    public static void UnityOnMainAdClosed()
    {
        if (_onMainAdClosed != null)
        {
            _onMainAdClosed();
        }
    }

    public static void UnityOnMainAdNavigated()
    {
        if (_onMainAdNavigated != null)
        {
            _onMainAdNavigated();
        }
    }

    public static void UnityOnMainAdReady()
    {
        if (_onMainAdReady != null)
        {
            _onMainAdReady();
        }
    }

    public delegate void CallbackArg0();
}
