/*
 * Builds a 3D model AR target config from a parsed JSON dictionary and writes it back in the same
 * shape. Parse requires a "res" dictionary with an entry for the fixed platform name and valid
 * model info, and returns null otherwise. Position, rotation, scale and the numeric-string flags
 * are optional; failures are logged and defaults kept. ToDict writes the same keys, with flags as
 * "1" or "0", so its output parses back to the same values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QCARExt.MiniJSON;

namespace QCARExt
{
	// configuration of AR Target for 3DModel
	public class ARTargetConfig3DModel : ARTargetConfig
	{
		public Vector3 Position;
		public Vector3 Scale;
		public Vector3 Rotation;
		public bool EnableExtendedTracking;
		public int PoseFilterType;
		public bool TargetLostDisplay;
		public bool QRCodeGenEnable;
		public RemoteARObjectInfo_3DModel ModelInfo;
		
		public ARTargetConfig3DModel()
		{
			type = "3DModel";
		}
		
		/// <summary>
		/// Only this platform's resource entry is read in Parse and written in ToDict.
		/// </summary>
		private static string platformName = "android";
		
		public static ARTargetConfig3DModel Parse(IDictionary arTargetConfig3dModelDict)
		{
			ARTargetConfig3DModel retValue = new ARTargetConfig3DModel();
			
			// A missing "res", or one that is not a dictionary, returns null.
			IDictionary resDict = arTargetConfig3dModelDict["res"] as IDictionary;
			if (resDict == null) {
				return null;
			}
			
			if (!resDict.Contains(platformName)) {
				// This warning is logged whatever Config allows for debug output.
				Debug.LogWarning("No asset specified for platform: " + platformName);
				return null;
			}
			
			IDictionary modelResDict = resDict[platformName] as IDictionary;
						
			RemoteARObjectInfo_3DModel modelInfo = RemoteARObjectInfo_3DModel.Parse(modelResDict);
			// Invalid model info rejects the whole config.
			if (modelInfo == null) {
				return null;
			}
			retValue.ModelInfo = modelInfo;
			
			// The three vectors share one try, so parsing stops at the first failure: a bad
			// "rotation" keeps the parsed Position but leaves Rotation and Scale at Vector3.zero.
			try {		
				IList positionVec3List = arTargetConfig3dModelDict["position"] as IList;
				retValue.Position = Utils.ListToVector3(positionVec3List);
				
				IList rotationVec3List = arTargetConfig3dModelDict["rotation"] as IList;
				retValue.Rotation = Utils.ListToVector3(rotationVec3List);
				
				IList scaleVec3List = arTargetConfig3dModelDict["scale"] as IList;
				retValue.Scale = Utils.ListToVector3(scaleVec3List);
			}
			catch (Exception ex) {
				if(Config.EnableDebugError()) {
					Debug.LogError ("Parse position/rotation/scale failed: " + ex.ToString());
				}	
			}
			
			retValue.EnableExtendedTracking = false;
			try {
				// Flags are numeric strings, so "1" or "2" gives true and "0" or "-1" gives false.
				// A missing key or non-string value gives null, Int32.Parse throws, and the false
				// default stays.
				int enableExtendedTrackingInt = Int32.Parse(arTargetConfig3dModelDict["enableExtendedTracking"] as string);
				if (enableExtendedTrackingInt > 0) {
					retValue.EnableExtendedTracking = true;
				}
			}
			catch (Exception ex) {
				if(Config.EnableDebugError()) {
					Debug.LogError ("Get extented tracking config failed : " + ex.ToString());
				}	
			}
			
			retValue.PoseFilterType = 0;
			try {
				// PoseFilterType keeps 0 when "poseFilter" is missing or not a number.
				retValue.PoseFilterType = Int32.Parse(arTargetConfig3dModelDict["poseFilter"] as string);
			}
			catch (Exception ex) {
				if(Config.EnableDebugError()) {
					Debug.LogError ("Get pose filter config failed : " + ex.ToString());
				}
			}
			
			retValue.TargetLostDisplay = false;
			try {
				int targetLostDisplayInt = Int32.Parse(arTargetConfig3dModelDict["targetLostDisplay"] as string);
				if (targetLostDisplayInt > 0) {
					retValue.TargetLostDisplay = true;
				}
			}
			catch (Exception ex) {
				if(Config.EnableDebugError()) {
					Debug.LogError ("Get targetLostDisplay config failed : " + ex.ToString());
				}	
			}
			
			retValue.QRCodeGenEnable = false;
			try {
				int qrCodeGenEnableInt = Int32.Parse(arTargetConfig3dModelDict["qrCodeGenEnable"] as string);
				if (qrCodeGenEnableInt > 0) {
					retValue.QRCodeGenEnable = true;
				}
			}
			catch (Exception ex) {
				if(Config.EnableDebugError()) {
					Debug.LogError ("Get QRCodeGenEnable config failed : " + ex.ToString());
				}	
			}
			
			return retValue;
		}
		
		public RemoteARObjectInfo_3DModel GetRemote3dModelInfo(string modelName)
		{
			// The config holds a single model, returned whatever name is passed.
			return ModelInfo;
		}
		
		/// <summary>
		/// ModelInfo must be set, since its ToDict is called; vectors are written as lists through
		/// Utils.Vector3ToList.
		/// </summary>
		public override Dictionary<string, object> ToDict()
		{
			Dictionary<string, object> retDict = new Dictionary<string, object>();
			retDict.Add ("type", type);
		
			Dictionary<string, object> resDict = new Dictionary<string, object>();
			resDict.Add(platformName, ModelInfo.ToDict());			
			retDict.Add ("res", resDict);

			retDict.Add ("position", Utils.Vector3ToList(Position));
			retDict.Add ("rotation", Utils.Vector3ToList(Rotation));
			retDict.Add ("scale", Utils.Vector3ToList(Scale));
			retDict.Add ("enableExtendedTracking", EnableExtendedTracking ? "1" : "0");
			retDict.Add ("poseFilter", PoseFilterType.ToString());
			retDict.Add ("targetLostDisplay", TargetLostDisplay ? "1" : "0");
			retDict.Add ("qrCodeGenEnable", QRCodeGenEnable ? "1" : "0");
			
			return retDict;
		}
	}
} // namespace QCARExt
