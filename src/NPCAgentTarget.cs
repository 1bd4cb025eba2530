/// <summary>
/// Keeps the NPCAgents that have claimed this destination in a set, so an agent added twice counts
/// once, and reports the destination available while fewer than AgentLimit agents hold it.
/// </summary>
public class NPCAgentTarget : UnityEngine.MonoBehaviour
{
	public int AgentLimit = 1;

	private System.Collections.Generic.HashSet<NPCAgent> _agent = new System.Collections.Generic.HashSet<NPCAgent>();

	public bool AddAgent(NPCAgent agent)
	{
		return _agent.Add(agent);
	}

	public int GetAgentCount()
	{
		return _agent.Count;
	}

	public bool IsAgentTarget(NPCAgent agent)
	{
		return _agent.Contains(agent);
	}

	public bool IsAvailable()
	{
		return _agent.Count < AgentLimit;
	}

	public bool RemoveAgent(NPCAgent agent)
	{
		return _agent.Remove(agent);
	}
}
