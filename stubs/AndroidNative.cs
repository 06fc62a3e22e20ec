// Stand-in for the Android Native plug-in's local notifications, a device service: the manager keeps what is
// scheduled (a cancel empties it), so that a run can show what the device would hold.
using System.Collections.Generic;

namespace SA.Common.Pattern {
	public static class Singleton<T> where T : new() {
		public static T Instance = new T();
	}
}

namespace SA.Common.Util {
	public static class IdFactory {
		static int id;
		public static int NextId => ++id;
	}
}

public class AndroidNotificationBuilder {
	public int id;
	public string title;
	public string message;
	public int seconds;

	public AndroidNotificationBuilder(int id, string title, string message, int seconds) {
		this.id = id;
		this.title = title;
		this.message = message;
		this.seconds = seconds;
	}
}

public class AndroidNotificationManager {
	public List<AndroidNotificationBuilder> scheduled = new List<AndroidNotificationBuilder>();

	public void CancelAllLocalNotifications() => scheduled.Clear();
	public void ScheduleLocalNotification(AndroidNotificationBuilder builder) => scheduled.Add(builder);
}
