/*
 * Pages a scroll view left or right by 1280 units with a position tween and ignores clicks while a
 * previous tween may still be running. SVPos holds the latest target position, so each tween
 * starts from the last target rather than from a mid-motion position.
 */
using UnityEngine;

public class LevelMove : MonoBehaviour {

	public UIButton LeftBtn;
	public UIButton RightBtn;
	public TweenPosition scrollView;

	Vector3 SVPos;
	private float	last_time;

	// Use this for initialization
	void Start () {
		SVPos = scrollView.transform.position;
		last_time = Time.time;
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void OnLeftButtonClick()
	{
		// Drops clicks that come within one tween duration of the last click that passed this
		// check.
		if (Time.time - last_time < scrollView.duration)
			return;

		last_time = Time.time;

		int distance = 1280;
		if (scrollView.transform.position.x >= 0)
			return;
		TwPos(SVPos,new Vector3(SVPos.x+distance, SVPos.y, SVPos.z));
		SVPos =new Vector3(SVPos.x+distance, SVPos.y, SVPos.z);
	}

	public void OnRightButtonClick()
	{
		if (Time.time - last_time < scrollView.duration)
			return;

		last_time = Time.time;

		int distance = 1280;
		if (scrollView.transform.position.x <= -7f)
			return;
		TwPos(SVPos,new Vector3(SVPos.x-distance, SVPos.y, SVPos.z));
		SVPos =new Vector3(SVPos.x-distance, SVPos.y, SVPos.z);
	}

	void TwPos(Vector3 from,Vector3 to)
	{
		scrollView.from = from;
		scrollView.to = to;
		
		scrollView.ResetToBeginning();
		scrollView.PlayForward();
	}
}
