// The physics stand-in's part of the player: a collider entering or leaving a trigger, delivered as Unity's physics would.
using UnityEngine;

namespace Player
{
	public static class Triggers
	{
		// OnTriggerEnter/OnTriggerExit to the trigger's object with the other collider, and to the other's object (and its
		// rigidbody's object) with the trigger's collider.
		public static string Send(string message, string name, string other)
		{
			GameObject a = Host.Find(name), b = Host.Find(other);
			if (a == null || b == null) return "Nothing to trigger: " + (a == null ? name : other);
			Collider trigger = a.GetComponent<Collider>(), col = b.GetComponent<Collider>();
			if (trigger == null || col == null) return "No collider: " + (trigger == null ? name : other);
			if (!trigger.enabled || !col.enabled) return "Collider disabled: " + (trigger.enabled ? other : name);
			a.SendMessage(message, col, SendMessageOptions.DontRequireReceiver);
			b.SendMessage(message, trigger, SendMessageOptions.DontRequireReceiver);
			Rigidbody body = col.attachedRigidbody;
			if (body != null && body.gameObject != b) body.gameObject.SendMessage(message, trigger, SendMessageOptions.DontRequireReceiver);
			Engine.Frame();
			return null;
		}
	}
}
