/*
 * Reads the "type" entry of a parsed JSON dictionary without regard to case and hands the
 * dictionary to the matching subclass parser. WebPage needs no other fields, and unknown types
 * give null. Serialization goes through ToDict, which returns null here, so ToJson depends on
 * subclasses overriding it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QCARExt.MiniJSON;

namespace QCARExt
{
	public class ARTargetConfig
	{
		public string type;
		
		public static ARTargetConfig Parse(IDictionary arTargetConfigDict)
		{
			if (arTargetConfigDict == null) {
				if(Config.EnableDebugError()) {
					Debug.LogError ("ARTarget dict is null");
				}
				return null;
			}
			
			ARTargetConfig retArTargetConfig = null;
			String strType = arTargetConfigDict["type"] as string;			
			switch (strType.ToLower()) {
				case "video":
					retArTargetConfig = ARTargetConfigVideo.Parse(arTargetConfigDict);
					break;
				case "3dmodel":
					retArTargetConfig = ARTargetConfig3DModel.Parse (arTargetConfigDict);
					break;
				case "webpage":
					retArTargetConfig = new ARTargetConfigWebPage { type = "WebPage" };
					break;
				default:
					retArTargetConfig = null;
					break;
			}
			
			return retArTargetConfig;
		}
		
		public virtual Dictionary<string, object> ToDict()
		{
			return null;
		}
		public virtual string ToJson()
		{
			return Json.Serialize(ToDict());
		}
	}
} // namespace QCARExt
