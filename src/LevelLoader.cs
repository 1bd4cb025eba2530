/*
 * Runs the loading screen. It shows a random hint, starts an asynchronous load of
 * CTSGlobals.NextLevelName about half a second after Awake, and reports progress in a label and in
 * the brightness of a light.
 */
using UnityEngine;

public class LevelLoader : MonoBehaviour
{
    public UILabel ProgressLabel;
    public string[] HintTexts;
    public UILabel Hint;
    public GameObject FntCache;
    public Light LoadingLight;

    private AsyncOperation _an;
    private LocalPlayer _local;
    private float _loadStart;

    void Awake()
    {
        _local = LocalPlayer.Instance();

        if (LoadingLight != null)
        {
            LoadingLight.intensity = 0;
        }

        // On low quality with a screen at least 1080 pixels high, switches to 720 lines at the
        // same aspect ratio, so 1920x1080 becomes 1280x720 fullscreen.
        if (_local.GameQuality == CTSQuality.eLow && Screen.height >= 1080)
        {
            float r = (float)Screen.width / Screen.height;
            Screen.SetResolution(Mathf.RoundToInt(720 * r), 720, true);
        }

        // This value is non-zero, so Start does not load at once; Update starts the load once this
        // time has passed.
        _loadStart = Time.time + 0.5f;


        if (_local.LoadAdOnLevelLoad)
        {
            _local.LoadAdOnLevelLoad = false;

           
        }
    }

    void OnDestroy()
    {
    }
    void Start()
    {
        Application.backgroundLoadingPriority = ThreadPriority.Low;

        if (_loadStart == 0)
        {
            _an = Application.LoadLevelAsync(CTSGlobals.NextLevelName);
            CTSGlobals.NextLevelName = null;
        }

        Hint.text = HintTexts[Random.Range(0, HintTexts.Length)];
    }

    void Update()
    {
        if (_an != null)
        {
            // Progress is scaled by 1.1, so 0.9 shows 99%.
            ProgressLabel.text = "Loading... " + Mathf.RoundToInt(_an.progress * 100 * 1.1f).ToString() + "%";

            if (LoadingLight != null)
            {
                LoadingLight.intensity = _an.progress;
            }
        }
        else
        {
            ProgressLabel.text = "Loading... 0%";
        }

        // Time.time does not advance at a zero time scale, so without this reset the delayed load
        // below would never start.
        if (Time.timeScale == 0f)
        {
            Time.timeScale = 1f;
        }

        if (_loadStart > 0 && _loadStart < Time.time)
        {
            _an = Application.LoadLevelAsync(CTSGlobals.NextLevelName);
            CTSGlobals.NextLevelName = null;
            // Zeroing it stops this branch from starting the load a second time.
            _loadStart = 0;
        }
    }
}
