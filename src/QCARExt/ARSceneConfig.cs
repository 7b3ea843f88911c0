/*
 * Holds one scene's configuration: a time stamp, a version and an array of data set configs. Parse
 * builds it from a deserialized JSON dictionary, ToDict and ToJson turn it back into the same
 * keys, and Load and Save keep that JSON in PlayerPrefs, encrypted through Utils, under a key
 * built from the scene id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using QCARExt.MiniJSON;
namespace QCARExt
{
	public class ARSceneConfig {
		public string timeStamp;
		public string version;
		QCARDataSetConfig[] dataSetConfigs;
	
	
		public ARSceneConfig() {
		}
		
		/// <summary>
		/// Returns null, never a partial config, when the dictionary is null, when timeStamp,
		/// version or dataSets is missing or of another type, or when any single data set entry
		/// fails to parse.
		/// </summary>
		static public ARSceneConfig Parse(IDictionary sceneConfigDict) {
			
			ARSceneConfig config = new ARSceneConfig();
			
			if (sceneConfigDict == null) {
				if(Config.EnableDebugError()) Debug.LogError("Scene config Dict is null");
				return null;
			}
			
			string timeStamp  = sceneConfigDict["timeStamp"] as string;
			if (timeStamp == null) {
				if(Config.EnableDebugError()) Debug.LogError ("Time Stamp for scene config doesn't exist");
				return null;
			}
			config.timeStamp  = timeStamp;


			string version  = sceneConfigDict["version"] as string;
			if (version == null) {
				if(Config.EnableDebugError()) Debug.LogError ("version for scene config doesn't exist");
				return null;
			}
			config.version  = version;
			
			
			IList dataSetConfigsList = sceneConfigDict["dataSets"] as IList;
			if (dataSetConfigsList == null) {
				if(Config.EnableDebugError()) Debug.LogError("DataSets config Dict is null");
				return null;
			}
			
			int count = dataSetConfigsList.Count;
			config.dataSetConfigs = new QCARDataSetConfig[count];
			for (int i=0; i<count; i++) {
				IDictionary dataSetConfigDict = dataSetConfigsList[i] as IDictionary;
				QCARDataSetConfig dataSetConfig = QCARDataSetConfig.Parse(dataSetConfigDict);
				if (dataSetConfig == null) {
					if(Config.EnableDebugError()) Debug.LogError("DataSet Config parse failed");
					return null;
				}
				config.dataSetConfigs[i] = dataSetConfig;
			}
			return config;
		}
		
		
		static public ARSceneConfig Load(string id) {
			
			// For id "abc" the key is "ARSceneConfig:abc"; Save builds the same key, so the two
			// must stay in step.
			string key = "ARSceneConfig:" + id;

			// A missing key returns null without decrypting anything, which the loader treats as
			// having no cached config.
			if (!PlayerPrefs.HasKey (key))
				return null;
			
			string jsonString = Utils.GetEncryptedPlayerPrefString(key);

			if(Config.EnableDebugLog()) Debug.Log("Load local scene config : " + jsonString);

			IDictionary sceneConfigDict = Json.Deserialize(jsonString) as IDictionary;
			
			if (sceneConfigDict == null) 
				return null;
			
			
			return Parse(sceneConfigDict);
		}
		
		
		static public bool Save(ARSceneConfig arSceneConfig, string id)  {
			
			string key = "ARSceneConfig:" + id;

			if (arSceneConfig == null)
				return false;
			
			IDictionary sceneConfigDict = arSceneConfig.ToDict();
			if (sceneConfigDict == null)
				return false;
			
			string jsonString = Json.Serialize(sceneConfigDict);
			
			Utils.SetEncryptedPlayerPrefString(key, jsonString);
			
			return true;
		}

		
		public int DataSetCount
		{
			get
			{
				if (dataSetConfigs == null) 
				{
					return 0;
				}
				else
				{
					return dataSetConfigs.Length;
				}
			}
		}
		
		
		
		/// <summary>
		/// idx must lie in 0 to DataSetCount - 1; the array index is used as given.
		/// </summary>
		public QCARDataSetConfig GetDataSetConfig(int idx)
		{
			return dataSetConfigs[idx];
		}
		

		public bool Empty()
		{
			if (dataSetConfigs == null || DataSetCount == 0) {
				return true;
			}
			return false;
		}
		
		
		/// <summary>
		/// Writes the keys that Parse reads, so ToJson output can go back through Json.Deserialize
		/// and Parse; with no data sets, dataSets is written as an empty list.
		/// </summary>
		public Dictionary<string, object> ToDict () {
			Dictionary<string, object> dict = new Dictionary<string, object>();
			
			dict.Add("timeStamp", timeStamp);
			dict.Add("version", version);
			
			
			List<Dictionary<string, object>> dataSetConfigDicts = new List<Dictionary<string, object>>();
			
			for(int i=0; i<DataSetCount; i++) {
				dataSetConfigDicts.Add(dataSetConfigs[i].ToDict());
			}
			
			dict.Add("dataSets", dataSetConfigDicts);
			return dict;
		}
		
		
		
		public string ToJson() {
			
			return Json.Serialize(ToDict());
		}
	}

}
