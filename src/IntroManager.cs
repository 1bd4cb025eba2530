/*
 * Runs the intro scene. It caps the frame rate at 30, stops the screen from sleeping, quits on
 * Escape, and when the intro finishes stores "Menu" as the next level and loads the "LevelLoader"
 * scene.
 */
using UnityEngine;

public class IntroManager : MonoBehaviour
{ 

    public UITexture LogoTexture;

    public IntroManager()
    {
    }

    public void Awake()
    {        
        Application.targetFrameRate = 30;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }    

    public void OnIntroFinished()
    {
        // Set before the load so the loader scene can read which level to open.
        CTSGlobals.NextLevelName = "Menu";        
        Application.LoadLevel("LevelLoader");
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {            
            Application.Quit();
        }
    }


    // Use this for initialization
    public void Start()
    {
        if (!LocalPlayer.Instance().SaveGameLoaded && !CTSGlobals.BillerReady)
        {
        }
    }
    
}
