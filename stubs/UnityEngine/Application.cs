// Stand-in for Unity's engine: Application, RuntimePlatform, NetworkReachability (not the engine; only what callers use).
using System;
using System.IO;
using System.Net.NetworkInformation;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        internal static string dataPathValue, persistentPathValue;

        // src/ of the repo (Resources/, StreamingAssets/) unless the host sets it.
        public static string dataPath => dataPathValue ??= FindSrc();
        public static string persistentDataPath => persistentPathValue ??= Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "UnityARApp", "persistent")).FullName;
        /// <summary>
        /// Fixed at LinuxPlayer on any machine, unlike Unity, which reports the real platform.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        public static NetworkReachability internetReachability => Host.Reachability ?? MachineReachability();

        /// <summary>
        /// Opens nothing, unlike Unity: the URL is only recorded and logged.
        /// </summary>
        public static void OpenURL(string url) { Host.OpenedUrls.Add(url); Debug.Log("Application.OpenURL: " + url); }
        /// <summary>
        /// Unlike a Unity player, the process keeps running; only a flag is set.
        /// </summary>
        public static void Quit() { Host.QuitRequested = true; Debug.Log("Application.Quit"); }

        static string FindSrc()
        {
            for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "src", "Assembly-CSharp.csproj"))) return Path.Combine(d.FullName, "src");
            return Path.Combine(Directory.GetCurrentDirectory(), "src");
        }

        static NetworkReachability MachineReachability()
        {
            var result = NetworkReachability.NotReachable;
            try
            {
                if (!NetworkInterface.GetIsNetworkAvailable()) return result;
                foreach (var n in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (n.OperationalStatus != OperationalStatus.Up) continue;
                    switch (n.NetworkInterfaceType)
                    {
                        case NetworkInterfaceType.Loopback: case NetworkInterfaceType.Tunnel: continue;
                        case NetworkInterfaceType.Ppp: case NetworkInterfaceType.Wwanpp: case NetworkInterfaceType.Wwanpp2:
                            result = NetworkReachability.ReachableViaCarrierDataNetwork; break;
                        default: return NetworkReachability.ReachableViaLocalAreaNetwork;
                    }
                }
            }
            catch (Exception) { }
            return result;
        }
    }
}
