// Stand-in for NGUI 3.x example UIFollowTarget. Plain: it keeps its target; nothing follows on screen.
using UnityEngine;

public class UIFollowTarget : MonoBehaviour
{
	public Transform target;
}
