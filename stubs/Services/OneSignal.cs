// Stand-in for the OneSignal push plugin: the init builder keeps the game's handlers, and the host can deliver a notification to them.
using UnityEngine;

public class OSNotificationPayload
{
	public string title;
}

public class OSNotification
{
	public OSNotificationPayload payload = new OSNotificationPayload();
}

public class OSNotificationOpenedResult
{
	public OSNotification notification = new OSNotification();
}

public class OneSignal
{
	public enum OSInFocusDisplayOption { None, InAppAlert }

	public delegate void NotificationOpened (OSNotificationOpenedResult result);
	public delegate void NotificationReceived (OSNotification notification);

	public class UnityBuilder
	{
		public string appID;
		public NotificationOpened notificationOpenedDelegate;
		public NotificationReceived notificationReceivedDelegate;

		public UnityBuilder HandleNotificationOpened (NotificationOpened inNotificationOpenedDelegate)
		{
			notificationOpenedDelegate = inNotificationOpenedDelegate;
			return this;
		}

		public UnityBuilder HandleNotificationReceived (NotificationReceived inNotificationReceivedDelegate)
		{
			notificationReceivedDelegate = inNotificationReceivedDelegate;
			return this;
		}

		/// <summary>
		/// Here EndInit only keeps this builder for DeliverNotification and logs. The OneSignal
		/// SDK's EndInit starts its native SDK and registers the device for push notifications.
		/// </summary>
		public void EndInit ()
		{
			builder = this;
			Debug.Log("OneSignal: " + appID + " notification handlers registered");
		}
	}

	public static OSInFocusDisplayOption inFocusDisplayType = OSInFocusDisplayOption.InAppAlert;

	static UnityBuilder builder;

	public static UnityBuilder StartInit (string appID, string googleProjectNumber)
	{
		UnityBuilder Builder = new UnityBuilder();
		Builder.appID = appID;
		return Builder;
	}

	// Host side: a notification arrives (and the player opens it) through the registered handlers.
	public static void DeliverNotification (string title, bool opened)
	{
		if (builder == null)
		{
			return;
		}
		OSNotificationOpenedResult Result = new OSNotificationOpenedResult();
		Result.notification.payload.title = title;
		if (builder.notificationReceivedDelegate != null)
		{
			builder.notificationReceivedDelegate(Result.notification);
		}
		if (opened && builder.notificationOpenedDelegate != null)
		{
			builder.notificationOpenedDelegate(Result);
		}
	}
}
