// Stand-in for the host side of Unity's Application/PlayerPrefs (not the engine): paths, opened URLs, quit requests.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Host
    {
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested;
        // null: Application.internetReachability follows the machine's network state.
        public static NetworkReachability? Reachability;
        static readonly bool ioHooked = HookIO();

        static bool HookIO()
        {
            Resetting += () => { OpenedUrls.Clear(); QuitRequested = false; Reachability = null; Input.location.fix = null; PlayerPrefs.Reload(); };
            return true;
        }

        public static void SetPaths(string dataPath, string persistentDataPath)
        {
            _ = ioHooked;
            if (dataPath != null) Application.dataPathValue = dataPath;
            if (persistentDataPath != null) Application.persistentPathValue = System.IO.Directory.CreateDirectory(persistentDataPath).FullName;
            PlayerPrefs.Reload();
        }
    }
}
