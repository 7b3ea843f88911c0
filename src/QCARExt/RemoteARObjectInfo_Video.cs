using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using QCARExt.MiniJSON;
using UnityEngine;

namespace QCARExt
{
	/// <summary>
	/// A video file on the content service and how to show it: Transparent picks the prefab (0 opaque,
	/// 1 and 2 transparent), Chroma and the two thresholds key out its background.
	/// </summary>
	public class RemoteARObjectInfo_Video : DownloadableInfo
	{
		public string Url;
		public string Md5;
		public string TimeStamp;
		public int Transparent;
		public Color Chroma;
		public float Thresh1;
		public float Thresh2;
		
		/// <summary>
		/// id, url, md5 and timeStamp are required; priority, fileSize, transparent, chroma ("#RRGGBB"
		/// or "#RRGGBBAA") and the thresholds are optional. Every value is a string; a malformed one
		/// gives null.
		/// </summary>
		public static RemoteARObjectInfo_Video Parse(IDictionary dict)
		{
			if (dict == null) return null;
			
			try {
				RemoteARObjectInfo_Video info = new RemoteARObjectInfo_Video();
				info.Id = dict["id"] as string;
				info.Url = dict["url"] as string;
				info.Md5 = dict["md5"] as string;
				info.TimeStamp = dict["timeStamp"] as string;
				if (info.Id == null || !Utils.IsPlainName(info.Id) || info.Url == null || info.Md5 == null || info.TimeStamp == null)
					return null;
				
				info.Priority = dict.Contains("priority") ? int.Parse(dict["priority"] as string) : 0;
				info.FileSize = dict.Contains("fileSize") ? int.Parse(dict["fileSize"] as string) : -1;
				info.Transparent = dict.Contains("transparent") ? int.Parse(dict["transparent"] as string) : 0;
				if (dict.Contains("chroma"))
					info.Chroma = ParseColor(dict["chroma"] as string);
				info.Thresh1 = dict.Contains("thresh1") ? float.Parse(dict["thresh1"] as string, CultureInfo.InvariantCulture) : 0f;
				info.Thresh2 = dict.Contains("thresh2") ? float.Parse(dict["thresh2"] as string, CultureInfo.InvariantCulture) : 0f;
				return info;
			}
			catch (Exception e) {
				if (Config.EnableDebugError()) Debug.LogError(e);
				return null;
			}
		}
		
		private static Color ParseColor(string hex)
		{
			hex = hex.TrimStart('#');
			if (hex.Length != 6 && hex.Length != 8)
				throw new FormatException("Bad colour: " + hex);
			float[] c = { 0f, 0f, 0f, 1f };
			for (int i = 0; i < hex.Length / 2; i++) {
				c[i] = int.Parse(hex.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier) / 255f;
			}
			return new Color(c[0], c[1], c[2], c[3]);
		}
		
		private static string ColorToHex(Color c)
		{
			return "#" + Hex(c.r) + Hex(c.g) + Hex(c.b) + Hex(c.a);
		}
		
		private static string Hex(float v)
		{
			return ((int)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255f)).ToString("X2");
		}
		
		/// <summary>
		/// Kept apart from images, models and data sets that share an id.
		/// </summary>
		public static string ComposePrefKey(string id)
		{
			return "Video:" + id;
		}
		
		public static RemoteARObjectInfo_Video Load(string id)
		{
			string key = ComposePrefKey(id);
			if (!PlayerPrefs.HasKey(key)) return null;
			
			return Parse(Json.Deserialize(Utils.GetEncryptedPlayerPrefString(key)) as IDictionary);
		}
		
		public static bool Save(RemoteARObjectInfo_Video info)
		{
			if (info == null) return false;
			
			Utils.SetEncryptedPlayerPrefString(ComposePrefKey(info.Id), info.ToJson());
			return true;
		}
		
		public Dictionary<string, object> ToDict()
		{
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict.Add("id", Id);
			dict.Add("priority", Priority.ToString());
			dict.Add("url", Url);
			dict.Add("md5", Md5);
			dict.Add("timeStamp", TimeStamp);
			dict.Add("fileSize", FileSize.ToString());
			dict.Add("transparent", Transparent.ToString());
			dict.Add("chroma", ColorToHex(Chroma));
			dict.Add("thresh1", Thresh1.ToString(CultureInfo.InvariantCulture));
			dict.Add("thresh2", Thresh2.ToString(CultureInfo.InvariantCulture));
			return dict;
		}
		
		public string ToJson()
		{
			return Json.Serialize(ToDict());
		}
	}
}
