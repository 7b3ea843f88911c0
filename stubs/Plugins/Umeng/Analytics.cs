// Stand-in for the Umeng analytics plugin: events are only logged (no analytics service is rebuilt).
using UnityEngine;

namespace Umeng
{
	public static class Analytics
	{
		public static void EventEndWithPrimarykey(string eventId, string primaryKey) =>
			Debug.Log("[Umeng] EventEnd " + eventId + " key=" + primaryKey);
	}
}
