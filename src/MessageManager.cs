/*
 * Queues modal messages and shows them one at a time through MessageUI, pausing game time while
 * one is up. UpdateMessages is passed as the dialog's closed callback, so each close shows the
 * next message, and an empty queue restores timeScale to 1.
 */
using UnityEngine;
using System.Collections.Generic;

public class MessageManager : MonoBehaviour {
	static MessageManager __instance;

	private class MessageData {
		public string title;
		public string message;
		public string oktext;
		public SSTools.Callback callback;
	}
	private List<MessageData> _messages = new List<MessageData>();

	public MessageUI Message;

	public void AddMessage(string message, string title, SSTools.Callback callback = null, string oktext = null) {
		// Only compares against the queue head: "A" then "A" drops the second, but "A","B","A"
		// keeps all three.
		if(_messages.Count <= 0 || _messages[0].message != message) {
			MessageData data = new MessageData();
			data.message = message;
			data.title = title;
			data.callback = callback;
			data.oktext = oktext;

			_messages.Add(data);
			UpdateMessages();
		}
	}

	void Awake() {
		__instance = this;
	}

	void OnDestroy() {
		_messages.Clear();
		__instance = null;
	}

	void UpdateMessages() {
		if(_messages.Count == 0) {
			Time.timeScale = 1f;
			return;
		}

		// If the dialog is already open, the message waits until the closed callback runs.
		if(!Message.isActiveAndEnabled) {
			Time.timeScale = 0f;
			Message.Show(_messages[0].title, _messages[0].message, _messages[0].callback, UpdateMessages, _messages[0].oktext);
			// Shown messages leave the list, so it holds only pending ones.
			_messages.RemoveAt(0);
		}

	}


	public static MessageManager Instance {
		get {return __instance;}
	}


}
