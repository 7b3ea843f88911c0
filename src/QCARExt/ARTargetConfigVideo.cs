/*
 * Reads and writes the settings of a video AR target: Parse turns a loosely typed dictionary into
 * an ARTargetConfigVideo, and ToDict turns it back into a dictionary with the same keys. Video
 * resources are kept as name and info pairs in insertion order; they are filled through
 * AddRemoteVideoInfo and looked up by name. Each option after the resources is read inside a try
 * block. A missing or malformed value therefore logs an error and leaves that option at its
 * default instead of failing the whole parse.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace QCARExt
{
	public class ARTargetConfigVideo : ARTargetConfig
	{
		public Vector3 Position = new Vector3 ();
		public Vector3 Scale;
		public Vector3 Rotation = new Vector3 ();
		public int Loop;
		public int Transparent = 0;
		public bool TargetLostDisplay = false;
		public bool QRCodeGenEnable = false;
		public string RedirectUrl;

		/// <summary>
		/// This is a list rather than a dictionary, so order follows insertion and names are not
		/// checked; a repeated name is kept twice.
		/// </summary>
		private  List<KeyValuePair<string, RemoteARObjectInfo_Video> > videos = new List<KeyValuePair<string, RemoteARObjectInfo_Video> > ();
		 
		public  ARTargetConfigVideo ()
		{
			type = "Video";
		}

		public static  ARTargetConfigVideo Parse (IDictionary arTargetConfigVideoDict)
		{
			ARTargetConfigVideo ret = new ARTargetConfigVideo ();

			if (arTargetConfigVideoDict == null) {
				if (Config.EnableDebugError())
					Debug.LogError ("ARTarget Config Video Dict is null");
				return null;
			}

			// When "res" is absent or is not a dictionary, the config simply has no videos.
			IDictionary resources = arTargetConfigVideoDict ["res"] as IDictionary;
			if (resources != null) {
				foreach (string videoName in resources.Keys) {
					
					IDictionary arVideoInfoDict = resources[videoName] as IDictionary;
					ret.AddRemoteVideoInfo (videoName, RemoteARObjectInfo_Video.Parse (arVideoInfoDict));
				}
			}

			// The three vectors share one try block. If reading position throws, rotation and
			// scale are not read and keep their defaults; Scale has no initializer, so its default
			// is zero.
			try {
				//get position
                IList positionArray = arTargetConfigVideoDict["position"] as IList;
				ret.Position = Utils.ListToVector3(positionArray);

				//get rotation
                IList rotationArray = arTargetConfigVideoDict["rotation"] as IList;
				ret.Rotation = Utils.ListToVector3(rotationArray);

				//get scale
                IList scaleArray = arTargetConfigVideoDict["scale"] as IList;
				ret.Scale = Utils.ListToVector3(scaleArray);
			} catch (System.Exception e) {
				if (Config.EnableDebugError())
					Debug.LogError ("Parse position/rotation/scale failed: " + e.ToString ());
			}
			
			//get loop option
			int loop = 1;
			try {
				// Values are expected as strings. A value that is not a string becomes null
				// through as, int.Parse then throws, and Loop stays 1.
				loop = int.Parse (arTargetConfigVideoDict ["loop"] as string);
			} catch (System.Exception e) {
				if (Config.EnableDebugError())
					Debug.LogError ("Video config doesn't have loop option " + e.ToString ());		
			}
			ret.Loop = loop;
			
			//get transparent option
			int transparent = 0;

			try {
				transparent = int.Parse (arTargetConfigVideoDict ["transparent"] as string);
			} catch (System.Exception e) {
				if (Config.EnableDebugError())
					Debug.LogError ("Video config doesn't have transparent option " + e.ToString ());		
			}
			ret.Transparent = transparent;
			
			ret.TargetLostDisplay = false;
			try {
				// Any positive number turns the flag on: "2" gives true, while "0" or "-1" gives
				// false.
				int targetLostDisplay = int.Parse(arTargetConfigVideoDict["targetLostDisplay"] as string);
				if (targetLostDisplay > 0)
				{
					ret.TargetLostDisplay = true;
				}
			}
			catch (System.Exception e) {
				if (Config.EnableDebugError())
					Debug.LogError ("Get targetLostDisplay config failed : " + e.ToString ());
			}

			ret.QRCodeGenEnable = false;
			try {
				int qrCodeGenEnable = int.Parse(arTargetConfigVideoDict["qrCodeGenEnable"] as string);
				if (qrCodeGenEnable > 0)
				{
					ret.QRCodeGenEnable = true;
				}
			}
			catch (System.Exception e) {
				if (Config.EnableDebugError())
					Debug.LogError ("Get QRCodeGenEnable config failed : " + e.ToString ());
			}

			ret.RedirectUrl = string.Empty;
			try {
				// A value that is not a string gives null here, replacing the empty default.
				ret.RedirectUrl = arTargetConfigVideoDict["redirectUrl"] as string;
			}
			catch (System.Exception e) {
				if (Config.EnableDebugError())
					Debug.LogError ("Get RedirectUrl config failed : " + e.ToString ());
			}

			return ret;
		}

		public List<string> GetAllVideoNames ()
		{
			List<string> videoNames = new List<string> ();
			
			foreach(KeyValuePair<string, RemoteARObjectInfo_Video> pair in  videos)
			{
				videoNames.Add(pair.Key);
			}
			
			return videoNames;
		}
		
		public void AddRemoteVideoInfo(string videoName, RemoteARObjectInfo_Video info)
		{
			videos.Add (new KeyValuePair<string, RemoteARObjectInfo_Video> (videoName, info));
		}
		
		/// <summary>
		/// Linear search: with a repeated name the first added entry wins, and an unknown name
		/// gives null.
		/// </summary>
		public RemoteARObjectInfo_Video GetRemoteVideoInfo(string videoName)
		{
			foreach(KeyValuePair<string, RemoteARObjectInfo_Video> pair in  videos)
			{
				if (videoName == pair.Key)
				{
					return pair.Value;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Numbers and flags are written back as strings, with "1" or "0" for flags, matching what
		/// Parse reads, so these options survive ToDict followed by Parse.
		/// </summary>
		public override   Dictionary<string, object> ToDict ()
		{
			Dictionary<string, object> ret = new Dictionary<string, object>();
			ret.Add ("type", type);
			Dictionary<string, object> res = new Dictionary<string, object>();
			foreach(KeyValuePair<string, RemoteARObjectInfo_Video> pair in  videos)
			{
				res.Add(pair.Key, pair.Value.ToDict());
			}
			
			ret.Add("res", res);
			
			ret.Add("position", Utils.Vector3ToList(Position));
			
			ret.Add("rotation", Utils.Vector3ToList(Rotation));
			
			ret.Add("scale", Utils.Vector3ToList(Scale));
			
			ret.Add("loop", Loop.ToString());
			
			ret.Add("transparent", Transparent.ToString());

			ret.Add("targetLostDisplay", TargetLostDisplay ? "1" : "0");
			
			ret.Add ("qrCodeGenEnable", QRCodeGenEnable ? "1" : "0");

			ret.Add ("redirectUrl", RedirectUrl);

			return ret;
		}
	}
}
