/*
 * Web-page target configuration; adds nothing to ARTargetConfig.
 */
using UnityEngine;

namespace QCARExt {
	public class ARTargetConfigWebPage : ARTargetConfig
	{
		public ARTargetConfigWebPage ()
		{
		}
	}
}
