/*
 * Hands out cache components per content kind and Id, kept as named children of a single lazily
 * created manager object. Each getter looks for a child named after the kind and Id, and creates
 * and parents that child if it is missing. It adds the matching cache component if absent and
 * writes the Id (and Ext for images and models) on every call before returning it. Repeat calls
 * for the same kind and Id reuse the found child, so callers share its events and refresh state.
 */
using UnityEngine;

namespace QCARExt
{
	public class LocalCacheManager : MonoBehaviour
	{
		#region Singleton 

		private static LocalCacheManager instance;
		
		public static LocalCacheManager Instance
		{
			get
			{
				// Unity's == also reports a destroyed object as null, so if the manager object is
				// destroyed a new one is made on the next access.
				if (instance == null)
				{
					GameObject instanceGo = new GameObject("LocalCacheManager");
					instance = instanceGo.AddComponent<LocalCacheManager>();
				}
				return instance;
			}
		}
		
		#endregion	
		
		#region QCARDataSet
		
		public ILocalCache GetLocalCacheQCARDataSet(string id)
		{
			// Create if not exist
			string childName = "LocalCache: QCARDataSet " + id;
			// Find treats '/' in the name as a hierarchy path, so an id containing '/' is never
			// matched and a new child is created on each call.
			Transform childTransform = transform.Find(childName);
			GameObject childGameObject = null;
		
			if (childTransform == null)	// need to create
			{
				// http://forum.unity3d.com/threads/transform-find-does-only-work-if-called-second-time.51248/
				childGameObject = new GameObject();
				// Parenting under the manager is what lets a later Find on this transform locate
				// the child by its name.
				childGameObject.transform.parent = transform; 

				childGameObject.name = childName;
			}
			else
			{
				childGameObject = childTransform.gameObject;
			}
			
			if ( childGameObject.GetComponent<LocalCacheQCARDataSet>() == null )
			{
				childGameObject.AddComponent<LocalCacheQCARDataSet>();
			}
				
			// Id is written on every call, whether the component was just added or already
			// existed.
			childGameObject.GetComponent<LocalCacheQCARDataSet>().Id = id;
			return childGameObject.GetComponent<LocalCacheQCARDataSet>();
		}
		#endregion QCARDataSet
		
		#region Video
	
		public ILocalCache GetLocalCacheVideo(string id)
		{
			// Create if not exist
			string childName = "LocalCache: Video " + id;
			Transform childTransform = transform.Find(childName);
			GameObject childGameObject = null;
		
			if (childTransform == null)	// need to create
			{
				// http://forum.unity3d.com/threads/transform-find-does-only-work-if-called-second-time.51248/
				childGameObject = new GameObject();
				childGameObject.transform.parent = transform; 
	
				childGameObject.name = childName;
			}
			else
			{
				childGameObject = childTransform.gameObject;
			}
			
			if ( childGameObject.GetComponent<LocalCacheVideo>() == null )
			{
				childGameObject.AddComponent<LocalCacheVideo>();
			}
				
			childGameObject.GetComponent<LocalCacheVideo>().Id = id;
			return childGameObject.GetComponent<LocalCacheVideo>();
		}
		
		#endregion Video
		
		#region 3DModel
		public ILocalCache GetLocalCache3DModel(string id, string ext)
		{
			// Create if not exist
			string childName = "LocalCache: 3DModel " + id;
			Transform childTransform = transform.Find(childName);
			GameObject childGameObject = null;
		
			if (childTransform == null)	// need to create
			{
				// http://forum.unity3d.com/threads/transform-find-does-only-work-if-called-second-time.51248/
				childGameObject = new GameObject();
				childGameObject.transform.parent = transform; 

				childGameObject.name = childName;
			}
			else
			{
				childGameObject = childTransform.gameObject;
			}
			
			if ( childGameObject.GetComponent<LocalCache3DModel>() == null )
			{
				childGameObject.AddComponent<LocalCache3DModel>();
			}
				
			childGameObject.GetComponent<LocalCache3DModel>().Id = id;
			// Ext is overwritten each time, so the latest caller's extension applies to that Id.
			// Models and images with the same Id stay apart because the kind is part of the name:
			// Id "7" gives "LocalCache: 3DModel 7" and "LocalCache: Image 7".
			childGameObject.GetComponent<LocalCache3DModel>().Ext = ext;
			
			return childGameObject.GetComponent<LocalCache3DModel>();
		}	
		#endregion 3DModel
		
		#region Image
		public ILocalCache GetLocalCacheImage(string id, string ext)
		{
			// Create if not exist
			string childName = "LocalCache: Image " + id;
			Transform childTransform = transform.Find(childName);
			GameObject childGameObject = null;
		
			if (childTransform == null)	// need to create
			{
				// http://forum.unity3d.com/threads/transform-find-does-only-work-if-called-second-time.51248/
				childGameObject = new GameObject();
				childGameObject.transform.parent = transform; 
				
				childGameObject.name = childName;
			}
			else
			{
				childGameObject = childTransform.gameObject;
			}
			
			if ( childGameObject.GetComponent<LocalCacheImage>() == null )
			{
				childGameObject.AddComponent<LocalCacheImage>();
			}
				
			childGameObject.GetComponent<LocalCacheImage>().Id = id;
			childGameObject.GetComponent<LocalCacheImage>().Ext = ext;
			
			return childGameObject.GetComponent<LocalCacheImage>();
		}	
		#endregion Image
		
	}
}
