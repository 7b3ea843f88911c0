// The basketball game on the Player's "basketball" scene (camera, basket trigger, wall, stand, the ball template
// under the screen ball, the digit displays); no physics runs, so a test plays the collisions.
using System.Linq;
using UnityEngine;
using Xunit;

public class BasketballTests
{
	const string TopScoreKey = "SightPlusBasketballTopScore";

	sealed class Game
	{
		public BasketBallCtrl Ctrl;
		public ScreenBallCtrl Screen;
		public GameObject Camera, Trigger, Wall, Stand;
	}

	// The Player's "basketball" scene after its first frame.
	static Game Build()
	{
		Scenes.BuildBasketball();
		Host.RunFrame();
		return new Game
		{
			Ctrl = Object.FindObjectOfType<BasketBallCtrl>(), Screen = Object.FindObjectOfType<ScreenBallCtrl>(),
			Camera = GameObject.Find("Main Camera"), Trigger = GameObject.Find("BasketTrigger"),
			Wall = GameObject.Find("Wall"), Stand = GameObject.Find("BasketStand"),
		};
	}

	// The digits a display shows, one shown glyph a place.
	static string Shown(Component display)
	{
		// Each child of the display is one place, and each place's children are glyphs. The names
		// of the active glyphs are joined in child order, e.g. "003".
		return string.Concat(display.transform.Cast<Transform>().Select(place =>
			string.Concat(place.Cast<Transform>().Where(g => g.gameObject.activeSelf).Select(g => g.name))));
	}

	static GameObject Shoot(Game g, float fromY, float toY)
	{
		// A vertical swipe at the middle of the 1280-wide screen; Host.Swipe queues steps + 2 = 7
		// touch frames, so eight frames play the whole swipe and one frame more. From 100 to 460
		// is 360 pixels, half the 720-pixel height.
		Host.Swipe(new Vector2(640, fromY), new Vector2(640, toY));
		Host.RunFrames(8);
		// Takes the last object so named, which these tests use as the ball the newest shot made.
		return Host.AllObjects().Last(o => o.name == "Basketball(Clone)");
	}

	/// <summary>
	/// No physics runs, so the collision is delivered by hand, carrying the other object's
	/// Collider.
	/// </summary>
	static void Hit(GameObject ball, GameObject other) { ball.SendMessage("OnCollisionEnter", new Collision(other.GetComponent<Collider>())); }

	// The ball drops into the basket from above.
	static void Score(GameObject ball, Game g)
	{
		// The ball is moved just above the trigger before the trigger message, and one frame then
		// runs so the score displays and the sound catch up.
		ball.transform.position = g.Trigger.transform.position + Vector3.up * 0.5f;
		ball.SendMessage("OnTriggerEnter", g.Trigger.GetComponent<Collider>());
		Host.RunFrame();
	}

	/// <summary>
	/// The clip name on the newest ball-audio clone, i.e. the sound of the latest hit.
	/// </summary>
	static string LastSound() { return Host.AllObjects().Last(o => o.name == "BallAudio(Clone)").GetComponent<AudioSource>().clip.name; }

	[Fact]
	public void ASwipeShootsABallWhoseHitsPlaySoundsUntilTheThirdWallHitAndTheSoundsGoAfterEightSeconds()
	{
		World.Start();
		Game g = Build();
		GameObject full = Shoot(g, 100, 460);   // half the screen height up: the longest shot
		Assert.True(full.activeSelf);
		Assert.Null(full.transform.parent);
		Assert.Equal(7f, full.rigidbody.velocity.z, 3);
		Assert.Equal(10.5f, full.rigidbody.velocity.y, 3);
		Assert.True(g.Screen.anim.GetBool("Shoot"));
		GameObject half = Shoot(g, 100, 280);

		Hit(full, g.Wall); Assert.Equal("ballLong", LastSound());
		Hit(full, g.Stand); Assert.Equal("ballShort", LastSound());
		// This is the second wall hit, with the stand hit between, so the ball still exists after
		// the frame.
		Hit(full, g.Wall); Host.RunFrame();
		Assert.False(full == null);
		Hit(full, g.Wall); Host.RunFrame();
		Assert.True(full == null);
		Score(half, g); Assert.Equal("ballInBasket", LastSound());

		// The four hits and the score each left one audio object.
		Assert.Equal(5, Host.AllObjects().Count(o => o.name == "BallAudio(Clone)"));
		World.RunSeconds(8.1f);
		Assert.Equal(0, Host.AllObjects().Count(o => o.name == "BallAudio(Clone)"));
	}

	[Fact]
	public void TheFirstBallStartsTheRoundAndLaterBallsScoreByTheirDistanceWithinZeroTo999()
	{
		World.Start();
		Game g = Build();
		Score(Shoot(g, 100, 460), g);   // 5 units out: starts the round only
		Assert.Equal("000", Shown(g.Ctrl.curScoreUI));
		// The clock reads minutes then seconds: 90 seconds shows as "0130".
		Assert.Equal("0130", Shown(g.Ctrl.timeUI));
		Score(Shoot(g, 100, 460), g);
		Assert.Equal("002", Shown(g.Ctrl.curScoreUI));
		Assert.Equal(new[] { "Shake" }, g.Ctrl.curScoreUI.GetComponent<PlayMakerFSM>().ReceivedEvents);

		g.Camera.transform.position = new Vector3(0, 1.5f, -2);   // 6.8 units out
		Score(Shoot(g, 100, 460), g);
		Assert.Equal("005", Shown(g.Ctrl.curScoreUI));
		g.Camera.transform.position = new Vector3(0, 3f, 4);      // 1.6 units out
		GameObject close = Shoot(g, 100, 460);
		Score(close, g);
		Assert.Equal("004", Shown(g.Ctrl.curScoreUI));
		Score(close, g);                                          // the same ball again counts once
		Assert.Equal("004", Shown(g.Ctrl.curScoreUI));
		// Each fresh GameObject counts as a new ball. Six close throws would take 4 below 0.
		for (int i = 0; i < 6; i++) g.Ctrl.BallIn(1f, new GameObject("ball"));
		Host.RunFrame();
		Assert.Equal("000", Shown(g.Ctrl.curScoreUI));              // never below 0
		for (int i = 0; i < 340; i++) g.Ctrl.BallIn(6.01f, new GameObject("ball"));
		Host.RunFrame();
		Assert.Equal("999", Shown(g.Ctrl.curScoreUI));              // never above 999
	}

	[Fact]
	public void ARoundEndsAfter90SecondsKeepingABetterScoreAsTheTopScoreForTheNextRun()
	{
		World.Start();
		// Set before Build so the scene reads it as the stored top score.
		PlayerPrefs.SetInt(TopScoreKey, 3);
		Game g = Build();
		Assert.Equal("003", Shown(g.Ctrl.topScoreUI));
		g.Ctrl.BallIn(5f, new GameObject("first"));
		// After the round-starting ball, two balls from 7 units give a current score of 6, which
		// beats the stored 3.
		g.Ctrl.BallIn(7f, new GameObject("a"));
		g.Ctrl.BallIn(7f, new GameObject("b"));
		// After 60.5 seconds, 30 seconds remain ("0030"). Another 30 seconds ends the round, which
		// resets the current score.
		World.RunSeconds(60.5f);
		Assert.Equal("0030", Shown(g.Ctrl.timeUI));
		World.RunSeconds(30f);
		Assert.Equal("0000", Shown(g.Ctrl.timeUI));
		Assert.Equal("000", Shown(g.Ctrl.curScoreUI));
		Assert.Equal("006", Shown(g.Ctrl.topScoreUI));
		Assert.Equal(new[] { "Shake" }, g.Ctrl.topScoreUI.GetComponent<PlayMakerFSM>().ReceivedEvents);
		Assert.Equal(new[] { "Shake", "Shake" }, g.Ctrl.timeUI.GetComponent<PlayMakerFSM>().ReceivedEvents);

		// A worse round keeps the top score; the next run finds it.
		g.Ctrl.BallIn(5f, new GameObject("first"));
		g.Ctrl.BallIn(7f, new GameObject("c"));
		World.RunSeconds(91f);
		Assert.Equal(6, PlayerPrefs.GetInt(TopScoreKey));
		Assert.Equal(new[] { "Shake" }, g.Ctrl.topScoreUI.GetComponent<PlayMakerFSM>().ReceivedEvents);
		// Resets the world but keeps the same persistent data folder, so the stored top score is
		// loaded again.
		World.Start(World.Data);
		g = Build();
		Assert.Equal("006", Shown(g.Ctrl.topScoreUI));
	}
}
