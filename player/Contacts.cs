// The physics stand-in's part of the player: a trigger entered or left or a collision, reported to both objects as
// Unity's physics would. Of several objects named NAME, the one nearest OTHER is the one touched.
using System;
using System.Globalization;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
	public static class Contacts
	{
		// OnTriggerEnter or OnTriggerExit, to NAME with OTHER's collider and to OTHER (and its rigidbody's object) with NAME's.
		public static string Trigger(string message, string name, string other)
		{
			GameObject b = Host.Find(other), a = Nearest(name, b);
			if (a == null) return "Nothing to trigger: " + name;
			Collider trigger = a.collider, col = b.collider;
			if (trigger == null || !trigger.enabled) return "No collider: " + name;
			if (col == null || !col.enabled) return "No collider: " + other;
			a.SendMessage(message, col, SendMessageOptions.DontRequireReceiver);
			b.SendMessage(message, trigger, SendMessageOptions.DontRequireReceiver);
			Rigidbody body = col.attachedRigidbody;
			if (body != null && body.gameObject != b) body.gameObject.SendMessage(message, trigger, SendMessageOptions.DontRequireReceiver);
			Engine.Frame();
			return null;
		}

		// OTHER SPEED: OTHER runs into NAME at SPEED metres a second.
		public static string Collide(string name, string otherAndSpeed)
		{
			int i = otherAndSpeed.LastIndexOf(' ');
			if (i < 0) throw new IndexOutOfRangeException();
			GameObject b = Host.Find(otherAndSpeed.Substring(0, i)), a = Nearest(name, b);
			if (a == null) return "Nothing to collide: " + name;
			Vector3 v = b.transform.forward * float.Parse(otherAndSpeed.Substring(i + 1), CultureInfo.InvariantCulture);
			a.SendMessage("OnCollisionEnter", new Collision(b, v), SendMessageOptions.DontRequireReceiver);
			b.SendMessage("OnCollisionEnter", new Collision(a, -v), SendMessageOptions.DontRequireReceiver);
			Engine.Frame();
			return null;
		}

		static GameObject Nearest(string name, GameObject other)
		{
			if (other == null) return null;
			GameObject best = null;
			float d = float.MaxValue;
			foreach (Transform t in Object.FindObjectsOfType(typeof(Transform)))
			{
				if (t.name != name || t.gameObject == other) continue;
				float e = (t.position - other.transform.position).sqrMagnitude;
				if (e < d)
				{
					d = e;
					best = t.gameObject;
				}
			}
			return best;
		}
	}
}
