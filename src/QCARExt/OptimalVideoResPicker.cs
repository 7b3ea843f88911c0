using System.Collections.Generic;
using UnityEngine;

namespace QCARExt.UtilityTools
{
	/// <summary>
	/// Chooses the video resolution for the current network: the higher one on a local-area network,
	/// the lower one otherwise.
	/// </summary>
	public static class OptimalVideoResPicker
	{
		private static bool IsOnLocalAreaNetwork()
		{
			return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
		}
		
		/// <summary>
		/// Video names carry their resolution as a number ("480p", "720p"); a name without digits
		/// counts as 0 and ties keep config order. Returns null for an empty list.
		/// </summary>
		public static string Pick(List<string> videoNames)
		{
			if (videoNames == null || videoNames.Count == 0)
				return null;
			
			bool high = IsOnLocalAreaNetwork();
			string picked = videoNames[0];
			foreach (string name in videoNames) {
				long res = Resolution(name), pickedRes = Resolution(picked);
				if (high ? res > pickedRes : res < pickedRes)
					picked = name;
			}
			return picked;
		}
		
		/// <summary>
		/// An empty id or "0" means that resolution is missing, and the other one is used.
		/// </summary>
		public static string LowResIdOrHighResId(string lowResId, string highResId)
		{
			bool noLow = string.IsNullOrEmpty(lowResId) || lowResId == "0";
			bool noHigh = string.IsNullOrEmpty(highResId) || highResId == "0";
			if (noHigh) return lowResId;
			if (noLow) return highResId;
			return IsOnLocalAreaNetwork() ? highResId : lowResId;
		}
		
		private static long Resolution(string name)
		{
			long res = 0;
			foreach (char c in name ?? string.Empty) {
				if (c >= '0' && c <= '9' && res < 100000000)
					res = res * 10 + (c - '0');
			}
			return res;
		}
	}
}
