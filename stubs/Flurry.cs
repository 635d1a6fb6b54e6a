// Stand-in for the analytics service (the game's SELROZA.Flurry, whose calls end at that
// service): each session, event and error is written to the log instead of being sent.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SELROZA
{
	public static class Flurry
	{
		public static void startSession(string a_apiKey)
		{
			Debug.Log("Flurry: session started");
		}

		public static void logEvent(string a_eventName, bool a_timed = false)
		{
			Debug.Log("Flurry: event " + a_eventName + (a_timed ? " (timed)" : ""));
		}

		public static void logEventWithParameters(string a_eventName, Dictionary<string, string> a_parameters, bool a_timed)
		{
			Debug.Log("Flurry: event " + a_eventName + (a_timed ? " (timed) " : " ") + string.Join(", ", a_parameters.Select(p => p.Key + "=" + p.Value)));
		}

		public static void endTimedEvent(string a_eventName)
		{
			Debug.Log("Flurry: end of " + a_eventName);
		}

		public static void setUserId(string a_userId)
		{
			Debug.Log("Flurry: user " + a_userId);
		}

		public static void logError(string a_errorId, string a_message)
		{
			Debug.Log("Flurry: error " + a_errorId + ": " + a_message);
		}
	}
}
