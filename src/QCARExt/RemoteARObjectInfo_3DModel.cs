using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using QCARExt.MiniJSON;
using UnityEngine;

namespace QCARExt
{
	/// <summary>
	/// A 3D model bundle on the content service. Ext comes from the url, as for images.
	/// </summary>
	public class RemoteARObjectInfo_3DModel : DownloadableInfo
	{
		public string Url;
		public string Ext;
		public string Md5;
		public string TimeStamp;
		
		/// <summary>
		/// id, url, md5 and timeStamp are required; priority and fileSize are optional. Every value is
		/// a string; a malformed one gives null.
		/// </summary>
		public static RemoteARObjectInfo_3DModel Parse(IDictionary dict)
		{
			if (dict == null) return null;
			
			try {
				RemoteARObjectInfo_3DModel info = new RemoteARObjectInfo_3DModel();
				info.Id = dict["id"] as string;
				info.Url = dict["url"] as string;
				info.Md5 = dict["md5"] as string;
				info.TimeStamp = dict["timeStamp"] as string;
				if (info.Id == null || !Utils.IsPlainName(info.Id) || info.Url == null || info.Md5 == null || info.TimeStamp == null)
					return null;
				
				info.Ext = Path.GetExtension(info.Url);
				info.Priority = dict.Contains("priority") ? int.Parse(dict["priority"] as string) : 0;
				info.FileSize = dict.Contains("fileSize") ? int.Parse(dict["fileSize"] as string) : -1;
				return info;
			}
			catch (Exception e) {
				if (Config.EnableDebugError()) Debug.LogError(e);
				return null;
			}
		}
		
		public static string ComposePrefKey(string id)
		{
			return "3DModel:" + id;
		}
		
		public static RemoteARObjectInfo_3DModel Load(string id)
		{
			string key = ComposePrefKey(id);
			if (!PlayerPrefs.HasKey(key)) return null;
			
			return Parse(Json.Deserialize(Utils.GetEncryptedPlayerPrefString(key)) as IDictionary);
		}
		
		public static bool Save(RemoteARObjectInfo_3DModel info)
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
			return dict;
		}
		
		public string ToJson()
		{
			return Json.Serialize(ToDict());
		}
	}
}
