/// <summary>
/// Waypoint for NPCMovement: Begin and Finish keep track of the NPCs heading to it, and
/// GetNextTarget picks a random successor from NextTargets; null means this is the final stop.
/// </summary>
public class NPCMovementTarget : UnityEngine.MonoBehaviour
{
	public NPCMovementTarget[] NextTargets;

	public bool ChangeParent;

	public UnityEngine.Transform Parent;

	public bool SnapFinalTarget;

	public float MinDistance = 0.5f;

	protected System.Collections.Generic.List<NPCMovement> _npcs = new System.Collections.Generic.List<NPCMovement>();

	public virtual void Begin(NPCMovement npc)
	{
		_npcs.Add(npc);
	}

	public virtual void Finish(NPCMovement npc)
	{
		_npcs.Remove(npc);
	}

	public virtual NPCMovementTarget GetNextTarget(NPCMovement npc)
	{
		if (NextTargets != null && NextTargets.Length != 0)
		{
			return NextTargets[UnityEngine.Random.Range(0, NextTargets.Length)];
		}
		return null;
	}

	public virtual void Reset()
	{
	}
}
