// Stand-in for the phone's Java class that LanguageManager.GetLocation calls through AndroidJavaObject
// (named after the Java class's last name segment; AndroidJavaObject finds it in this namespace).
using System.Globalization;

namespace UnityEngine.JavaStandIns
{
	public class LanguageManager
	{
		// Set by a host to play a phone whose Java side fails: GetLang throws.
		public static bool Failing;

		// CHS for simplified Chinese, CHT for traditional, EN otherwise, from the machine's UI culture.
		public string GetLang()
		{
			if (Failing) throw new System.Exception("java.lang.RuntimeException: LanguageManager.GetLang failed");
			string n = CultureInfo.CurrentUICulture.Name;
			if (!n.StartsWith("zh")) return "EN";
			return n.Contains("Hant") || n.EndsWith("-TW") || n.EndsWith("-HK") || n.EndsWith("-MO") ? "CHT" : "CHS";
		}
	}
}
