/*
 * Keeps a label on a scene transform and shows a job's cargo name. Awake caches the follow and
 * widget components. SetJobInfo points the follower at the target, enables it and leaves the
 * widget fully transparent.
 */
using UnityEngine;

public class JobUIInfo : MonoBehaviour
{
    public UILabel Cargo;
    public UILabel Destination;
    public UILabel Reward;
    public UILabel Distance;

    private UIFollowTarget _ftarget;
    private UIWidget _w;

	// Use this for initialization

    void Awake()
    {
        _ftarget = GetComponent<UIFollowTarget>();
        _w = GetComponent<UIWidget>();

    }

    public void SetJobInfo(Job j, Transform target)
    {
        Cargo.text = j.Name;
        
        _ftarget.target = target;
        _ftarget.enabled = true;

        Widget.alpha = 0f;
    }

    void Update()
    {

    }

    public UIWidget Widget
    {
        get
        {
            return _w;
        }
    }
}
