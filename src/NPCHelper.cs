/// <summary>
/// Passes this renderer's visibility changes on to the assigned NPC's SetVisible.
/// </summary>
public class NPCHelper : UnityEngine.MonoBehaviour
{
	public IWNPCMovement NPC;

	private void OnBecameInvisible()
	{
		NPC.SetVisible(false);
	}

	private void OnBecameVisible()
	{
		NPC.SetVisible(true);
	}
}
