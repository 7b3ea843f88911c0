using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QCARExt
{
	/// <summary>
	/// One tracking data set of a scene and the content of its targets, kept in config order.
	/// </summary>
	public class QCARDataSetConfig
	{
		public RemoteQCARDataSetInfo dataSetInfo;
		
		/// <summary>
		/// A user-defined data set is built from the camera frame instead of being downloaded.
		/// </summary>
		public bool IsUserDefined;
		
		private List<KeyValuePair<string, ARTargetConfig>> targets = new List<KeyValuePair<string, ARTargetConfig>>();
		
		/// <summary>
		/// Returns null when the dict is null, the data set info fails, "targets" is not a dict or any
		/// target fails to parse.
		/// </summary>
		public static QCARDataSetConfig Parse(IDictionary dataSetConfigDict)
		{
			if (dataSetConfigDict == null) {
				if (Config.EnableDebugError())
					Debug.LogError("DataSet config dict is null");
				return null;
			}
			
			QCARDataSetConfig config = new QCARDataSetConfig();
			try {
				config.dataSetInfo = RemoteQCARDataSetInfo.Parse(dataSetConfigDict["dataSetInfo"] as IDictionary);
			}
			catch (Exception e) {
				if (Config.EnableDebugError())
					Debug.LogError(e);
			}
			if (config.dataSetInfo == null) {
				if (Config.EnableDebugError())
					Debug.LogError("DataSet info parse failed");
				return null;
			}
			
			IDictionary targetsDict = dataSetConfigDict["targets"] as IDictionary;
			if (targetsDict == null) {
				if (Config.EnableDebugError())
					Debug.LogError("DataSet " + config.dataSetInfo.Id + " has no targets dict");
				return null;
			}
			
			foreach (string targetName in targetsDict.Keys) {
				ARTargetConfig targetConfig = null;
				// ARTargetConfig.Parse throws for a target without a type.
				try {
					targetConfig = ARTargetConfig.Parse(targetsDict[targetName] as IDictionary);
				}
				catch (Exception e) {
					if (Config.EnableDebugError())
						Debug.LogError(e);
				}
				if (targetConfig == null) {
					if (Config.EnableDebugError())
						Debug.LogError("Target config parse failed: " + targetName);
					return null;
				}
				config.targets.Add(new KeyValuePair<string, ARTargetConfig>(targetName, targetConfig));
			}
			
			config.IsUserDefined = (dataSetConfigDict["isUserDefined"] as string) == "1";
			return config;
		}
		
		public List<string> GetAllTargetNames()
		{
			List<string> names = new List<string>();
			foreach (KeyValuePair<string, ARTargetConfig> pair in targets) {
				names.Add(pair.Key);
			}
			return names;
		}
		
		public ARTargetConfig GetTargetConfig(string targetName)
		{
			foreach (KeyValuePair<string, ARTargetConfig> pair in targets) {
				if (pair.Key == targetName) {
					return pair.Value;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Keys match those Parse reads. A target without fields of its own (a web page) is written
		/// as its type alone.
		/// </summary>
		public Dictionary<string, object> ToDict()
		{
			Dictionary<string, object> targetsDict = new Dictionary<string, object>();
			foreach (KeyValuePair<string, ARTargetConfig> pair in targets) {
				Dictionary<string, object> targetDict = pair.Value.ToDict();
				if (targetDict == null) {
					targetDict = new Dictionary<string, object>();
					targetDict.Add("type", pair.Value.type);
				}
				targetsDict[pair.Key] = targetDict;
			}
			
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict.Add("dataSetInfo", dataSetInfo.ToDict());
			dict.Add("targets", targetsDict);
			dict.Add("isUserDefined", IsUserDefined ? "1" : "0");
			return dict;
		}
	}
}
