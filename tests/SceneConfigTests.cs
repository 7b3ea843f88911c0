/*
 * Checks that a config parsed from the sample scene is saved to PlayerPrefs without its plain data
 * set id showing, and that a later run loads it back with identical JSON.
 */
using System.Collections;
using System.IO;
using ContentServer;
using QCARExt;
using QCARExt.MiniJSON;
using UnityEngine;
using Xunit;

public class SceneConfigTests
{
	static IDictionary SampleScene()
	{
		return Json.Deserialize(File.ReadAllText(Path.Combine(ContentService.SampleDir, "scenes", "2013001", "70001.json"))) as IDictionary;
	}

	[Fact]
	public void SceneConfigFromTheServiceIsSavedEncryptedAndLoadedBack()
	{
		World.Start();
		ARSceneConfig config = ARSceneConfig.Parse(SampleScene());
		Assert.NotNull(config);
		Assert.True(ARSceneConfig.Save(config, "70001"));
		Assert.DoesNotContain("sample70001", PlayerPrefs.GetString("ARSceneConfig:70001"));

		World.Start(World.Data); // a second run finds the first one's PlayerPrefs
		ARSceneConfig loaded = ARSceneConfig.Load("70001");
		Assert.Equal(config.ToJson(), loaded.ToJson());
	}
}
