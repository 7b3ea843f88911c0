/*
 * Owns the on-disk layout for remote content. Under Application.persistentDataPath sits a
 * RemoteData root with one folder per kind (data sets, videos, models, images), and each kind
 * folder holds a subfolder per Id containing that Id's files. Paths are rebuilt from the static
 * folder names on every access. The Compose methods turn an Id, plus an extension for models and
 * images, into subfolder and file paths. The Instance getter creates the object and then checks
 * and builds the folder tree. The DeleteAll methods remove whole kind folders on disk and leave
 * PlayerPrefs records untouched.
 */
using UnityEngine;
using System.IO;

namespace QCARExt
{
	public class LocalFileManager : MonoBehaviour
	{
		#region Singleton

		private static LocalFileManager instance;
		
		/// <summary>
		/// Folder names below the persistent data path; every path property reads them on access,
		/// so changing one moves all later paths.
		/// </summary>
		public static string RemoteDataRootDir = "RemoteData";
		public static string QCARDataSetDir = "QCARDataSets";
		public static string VideoDir = "Videos";
		public static string ModelDir = "3DModels";
		public static string ImageDir = "Images";
		
		public static LocalFileManager Instance
		{
			get
			{
				if (instance == null)
				{
					GameObject instanceGo = new GameObject("LocalFileManager");
					instance = instanceGo.AddComponent<LocalFileManager>();
					
					// Folder setup runs only when the instance is first created, not on later
					// accesses, so folders removed afterwards are not rebuilt here.
					if (!instance.IsRemoteDataDirectoryComplete())
					{
						if (instance.BuildRemoteDataDirectory())
						{
							if (Config.EnableDebugLog())
								Debug.Log("Remote Data Directory build complete");
						}
						else
						{
							if (Config.EnableDebugError())
								Debug.LogError("Remote Data Directory build failed");
						}
					}
					else
					{
						if (Config.EnableDebugLog())
								Debug.Log("Remote Data Directory already exist");
					}
				}
				return instance;
			}
		}
		
		#endregion
		
		#region Static MonoBehaviour
		
		/// <summary>
		/// No startup work here; folder setup happens in the Instance getter.
		/// </summary>
		void Start ()
		{
		}
		
		#endregion
		
		#region Directory & File
				
		public string RemoteDataRootFullPath
		{
			get
			{
				// Root of all cached content; the other path properties build on it, so images
				// live in RemoteData/Images under the persistent data path.
				return Path.Combine(Application.persistentDataPath, RemoteDataRootDir);
 			}
		}
		
		public string QCARDataSetFullPath
		{
			get
			{
				return Path.Combine(RemoteDataRootFullPath, QCARDataSetDir);
			}
		}
		
		public string VideoFullPath
		{
			get
			{
				return Path.Combine(RemoteDataRootFullPath, VideoDir);
			}
		}
		
		public string ModelFullPath
		{
			get
			{
				return Path.Combine(RemoteDataRootFullPath, ModelDir);
			}
		}
		public string ImageFullPath
		{
			get
			{
				return Path.Combine(RemoteDataRootFullPath, ImageDir);
			}
		}
		
		/// <summary>
		/// True only when the root and all four kind folders exist; any single missing folder makes
		/// it false.
		/// </summary>
		public bool IsRemoteDataDirectoryComplete()
		{
			if (!Directory.Exists(RemoteDataRootFullPath))
				return false;
			if (!Directory.Exists(QCARDataSetFullPath))
				return false;
			if (!Directory.Exists(VideoFullPath))
				return false;
			if (!Directory.Exists(ModelFullPath))
				return false;
			if (!Directory.Exists(ImageFullPath))
				return false;
			
			
			return true;
		}
		
		public bool BuildRemoteDataDirectory()
		{
			// Creates the root first, then each kind folder, skipping those that exist. It stops
			// with false at the first failure, leaving later folders unbuilt, and each failure is
			// logged only when Config allows error logs.
			if (!Directory.Exists(RemoteDataRootFullPath))
			{
				try
				{
					Directory.CreateDirectory(RemoteDataRootFullPath);
				}
				catch (System.Exception e)
				{
					if (Config.EnableDebugError())
						Debug.LogError("Create Directory: " + RemoteDataRootFullPath + " failed. " + e.ToString());
					return false;
				}
			}
			
			if (!Directory.Exists(QCARDataSetFullPath))
			{
				try
				{
					Directory.CreateDirectory(QCARDataSetFullPath);
				}
				catch (System.Exception e)
				{
					if (Config.EnableDebugError())
						Debug.LogError("Create Directory: " + QCARDataSetFullPath + " failed. " + e.ToString());
					return false;
				}
			}
			
			if (!Directory.Exists(VideoFullPath))
			{
				try
				{
					Directory.CreateDirectory(VideoFullPath);
				}
				catch (System.Exception e)
				{
					if (Config.EnableDebugError())
						Debug.LogError("Create Directory: " + VideoFullPath + " failed. " + e.ToString());
					return false;
				}
			}
			
			if (!Directory.Exists(ModelFullPath))
			{
				try
				{
					Directory.CreateDirectory(ModelFullPath);
				}
				catch (System.Exception e)
				{
					if (Config.EnableDebugError())
						Debug.LogError("Create Directory: " + ModelFullPath + " failed. " + e.ToString());
					return false;
				}
			}
			
			if (!Directory.Exists(ImageFullPath))
			{
				try
				{
					Directory.CreateDirectory(ImageFullPath);
				}
				catch (System.Exception e)
				{
					if (Config.EnableDebugError())
						Debug.LogError("Create Directory: " + ImageFullPath + " failed. " + e.ToString());
					return false;
				}
			}
			
			return true;
		}
	
		#endregion

		#region New Management Concept (20140522)
		// Subfolder name is ID of each ARObj
		
		public string ComposeQCARDataSetSubFolderFullPath(string name)
		{
			return Path.Combine(QCARDataSetFullPath, name);
		}
		
		public string ComposeVideoSubFolderFullPath(string name)
		{
			return Path.Combine(VideoFullPath, name);
		}
		
		public string ComposeModelSubFolderFullPath(string name)
		{
			return Path.Combine(ModelFullPath, name);
		}
		
		public string ComposeImageSubFolderFullPath(string name)
		{
			return Path.Combine(ImageFullPath, name);
		}
		
		/// <summary>
		/// Returns true when the folder already exists or was made. Directory.CreateDirectory also
		/// makes missing parents, so this restores a kind folder removed by a DeleteAll call.
		/// Failures are logged through Debug.Log without checking Config.
		/// </summary>
		public bool CreateQCARDataSetDir(string name)
		{
			string dirPath = ComposeQCARDataSetSubFolderFullPath(name);
			
			if (!Directory.Exists(dirPath))
			{
				try
				{
					Directory.CreateDirectory(dirPath);
				}
				catch (System.Exception e)
				{
					Debug.Log("Create Directory: " + dirPath + " failed. " + e.ToString());
					
					return false;
				}
			}
			
			return true;
		}
		
		public bool CreateVideoDir(string name)
		{
			string dirPath = ComposeVideoSubFolderFullPath(name);
			
			if (!Directory.Exists(dirPath))
			{
				try
				{
					Directory.CreateDirectory(dirPath);
				}
				catch (System.Exception e)
				{
					Debug.Log("Create Directory: " + dirPath + " failed. " + e.ToString());
					
					return false;
				}
			}
			
			return true;
		}
		
		public bool CreateModelDir(string name)
		{
			string dirPath = ComposeModelSubFolderFullPath(name);
			
			if (!Directory.Exists(dirPath))
			{
				try
				{
					Directory.CreateDirectory(dirPath);
				}
				catch (System.Exception e)
				{
					Debug.Log("Create Directory: " + dirPath + " failed. " + e.ToString());
					
					return false;
				}
			}
			
			return true;
		}
		
		public bool CreateImageDir(string name)
		{
			string dirPath = ComposeImageSubFolderFullPath(name);
			
			if (!Directory.Exists(dirPath))
			{
				try
				{
					Directory.CreateDirectory(dirPath);
				}
				catch (System.Exception e)
				{
					Debug.Log("Create Directory: " + dirPath + " failed. " + e.ToString());
					
					return false;
				}
			}
			
			return true;
		}
		
		public string ComposeQCARDataXmlFileFullPath(string id)
		{
			string subFolderFullPath = ComposeQCARDataSetSubFolderFullPath(id);
			// The file name is the Id plus a fixed extension, so Id "a1" gives
			// QCARDataSets/a1/a1.xml; the .dat path below is built the same way.
			string filename = id + ".xml";
			
			return Path.Combine(subFolderFullPath, filename);
		}
		
		public string ComposeQCARDataDatFileFullPath(string id)
		{
			string subFolderFullPath = ComposeQCARDataSetSubFolderFullPath(id);
			string filename = id + ".dat";
			
			return Path.Combine(subFolderFullPath, filename);
		}
		
		public string ComposeVideoFileFullPath(string id)
		{
			string subFolderFullPath = ComposeVideoSubFolderFullPath(id);
			string filename = id + ".mp4";
			
			return Path.Combine(subFolderFullPath, filename);
		}

		
		public string ComposeModelFileFullPath(string id, string ext)
		{
			string subFolderFullPath = ComposeModelSubFolderFullPath(id);
			// The extension is joined without adding a dot, so callers pass it with one: Id "7"
			// with ext ".obj" gives 3DModels/7/7.obj.
			string filename = id + ext;
			
			return Path.Combine(subFolderFullPath, filename);
		}
		
		public string ComposeImageFileFullPath(string id, string ext)
		{
			string subFolderFullPath = ComposeImageSubFolderFullPath(id);
			string filename = id + ext;
			
			return Path.Combine(subFolderFullPath, filename);
		}
		
		public bool IsQCARDataFileExist(string id)
		{
			string xmlfullpath = ComposeQCARDataXmlFileFullPath(id);
			string datfullpath = ComposeQCARDataDatFileFullPath(id);
			
			// A data set counts as present only when both files exist; one without the other
			// reports false.
			if (File.Exists(xmlfullpath) && File.Exists(datfullpath))
				return true;
			return false;
		}
		
		public bool IsVideoFileExist(string id)
		{
			string fullpath = ComposeVideoFileFullPath(id);
			return File.Exists(fullpath);
		}
		
		public bool IsModelFileExist(string id, string ext)
		{
			string fullpath = ComposeModelFileFullPath(id, ext);
			return File.Exists(fullpath);
		}
		
		public bool IsImageFileExist(string id, string ext)
		{
			string fullpath = ComposeImageFileFullPath(id, ext);
			return File.Exists(fullpath);
		}
		
		public void DeleteQCARDataSet(string id)
		{
			try
			{
				// File.Delete does not fail on a missing file. The non-recursive Directory.Delete
				// afterwards throws if the folder still holds other files or is gone, and that
				// error is only logged.
				File.Delete(ComposeQCARDataXmlFileFullPath(id));
				File.Delete(ComposeQCARDataDatFileFullPath(id));
				
				Directory.Delete(ComposeQCARDataSetSubFolderFullPath(id));
			}
			catch (System.Exception e)
			{
				if (Config.EnableDebugLog())
					Debug.Log("Delete QCARDataSet Error: " + e.ToString());
			}
		}
		
		public void DeleteVideoData(string id)
		{
			try
			{
				File.Delete(ComposeVideoFileFullPath(id));
				
				// Non-recursive, so any other file left in the subfolder keeps it in place and the
				// exception is logged.
				Directory.Delete(ComposeVideoSubFolderFullPath(id));
			}
			catch (System.Exception e)
			{
				if (Config.EnableDebugError())
					Debug.LogError("Delete VideoFile Error: " + e.ToString());
			}
		}
		
		public void DeleteModelData(string id)
		{
			try
			{
				// A recursive delete removes the Id's whole subfolder whatever files it holds; a
				// missing folder throws and is only logged.
				Directory.Delete(ComposeModelSubFolderFullPath(id), true);
			}
			catch (System.Exception e)
			{
				if (Config.EnableDebugError())
					Debug.LogError("Delete ModelFile Error: " + e.ToString());
			}
		}

		public void DeleteImageData(string id)
		{
			try
			{
				// Same recursive removal as for models, applied to the image subfolder for this
				// Id.
				Directory.Delete(ComposeImageSubFolderFullPath(id), true);
			}
			catch (System.Exception e)
			{
				if (Config.EnableDebugError())
					Debug.LogError("Delete ModelFile Error: " + e.ToString());
			}
		}
		
		public void DeleteAllQCARDataSet()
		{
			// Removes the whole kind folder, including the folder itself, for every Id.
			// PlayerPrefs records are left, so caches for those Ids fail CheckSanity until they
			// are refreshed.
			DirectoryInfo folder = new DirectoryInfo(QCARDataSetFullPath);

			try
			{
				// http://msdn.microsoft.com/en-us/library/system.io.directoryinfo.delete.aspx
				folder.Delete(true);

			}
			catch (System.Exception e)
			{
				if (Config.EnableDebugError())
					Debug.LogError("Delete QCAR DataSet Folder failed " + e.ToString());
			}
		}
		
		public void DeleteAllVideoData()
		{
			DirectoryInfo folder = new DirectoryInfo(VideoFullPath);
			
			try
			{
				// http://msdn.microsoft.com/en-us/library/system.io.directoryinfo.delete.aspx
				folder.Delete(true);
				
			}
			catch (System.Exception e)
			{
				if (Config.EnableDebugError())
					Debug.LogError("Delete Video Folder failed " + e.ToString());
			}
		}
		
		public void DeleteAllModelData()
		{
			DirectoryInfo folder = new DirectoryInfo(ModelFullPath);
			
			try
			{
				// http://msdn.microsoft.com/en-us/library/system.io.directoryinfo.delete.aspx
				folder.Delete(true);
				
			}
			catch (System.Exception e)
			{
				if (Config.EnableDebugError())
					Debug.LogError("Delete Model Folder failed " + e.ToString());
			}
		}
		
		public void DeleteAllImageData()
		{
			DirectoryInfo folder = new DirectoryInfo(ImageFullPath);
			
			try
			{
				// http://msdn.microsoft.com/en-us/library/system.io.directoryinfo.delete.aspx
				folder.Delete(true);
				
			}
			catch (System.Exception e)
			{
				if (Config.EnableDebugError())
					Debug.LogError("Delete Model Folder failed " + e.ToString());
			}
		}
		
		public void DeleteAllRemoteData()
		{
			// Removes the entire root with every kind folder. IsRemoteDataDirectoryComplete then
			// returns false, and per-Id Create calls rebuild the parents they need.
			DirectoryInfo folder = new DirectoryInfo(RemoteDataRootFullPath);

			try
			{
				folder.Delete(true);
			}
			catch (System.Exception e)
			{
				if (Config.EnableDebugError())
					Debug.LogError("Delete Remote Data Folder failed " + e.ToString());
			}
		}
		#endregion New Management Concept (20140522)
	}
}
