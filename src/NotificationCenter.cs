/*
 * Routes named notifications between components. AddObserver registers a component under a name,
 * once per name; PostNotification wraps sender, name and data in a Notification and sends it to
 * each observer of that name; RemoveObserver takes a component off every name. Posting a name that
 * nobody registered does nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// observers get the notification through SendMessage: their method of that name, with no argument or the Notification
public class NotificationCenter : MonoBehaviour {

	public static NotificationCenter defaultCenter = null;

	private Dictionary<string, List<Component>> mObservers = new Dictionary<string, List<Component>>();

	void Awake() {
		defaultCenter = this;
	}

	public void AddObserver(Component observer, string name) {
		if (!mObservers.ContainsKey(name)) {
			mObservers[name] = new List<Component>();
		}
		if (!mObservers[name].Contains(observer)) {
			mObservers[name].Add(observer);
		}
	}

	public void RemoveObserver(Component observer) {
		foreach (List<Component> observers in mObservers.Values) {
			observers.Remove(observer);
		}
	}

	public void PostNotification(Component sender, string name) {
		PostNotification(sender, name, null);
	}

	public void PostNotification(Component sender, string name, Hashtable data) {
		if (!mObservers.ContainsKey(name)) {
			return;
		}
		Notification notification = new Notification(sender, name, data);
		// Walking a copy lets observers add or remove themselves during delivery without breaking
		// the loop.
		foreach (Component observer in mObservers[name].ToArray()) {
			// Destroyed Unity objects compare equal to null, so observers destroyed without
			// calling RemoveObserver are pruned here.
			if (observer == null) {
				mObservers[name].Remove(observer);
			} else {
				// With SendMessage's default option, Unity logs an error when the observer's
				// object has no method of this name.
				observer.SendMessage(name, notification);
			}
		}
	}

	public class Notification {
		public Component sender;
		public string name;
		public Hashtable data;

		public Notification(Component sender, string name, Hashtable data) {
			this.sender = sender;
			this.name = name;
			this.data = data;
		}
	}
}
