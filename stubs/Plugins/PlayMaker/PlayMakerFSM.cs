// Stand-in for PlayMaker: PlayMakerFSM records and logs the events it gets (no states run) and keeps its int variables.
using System.Collections.Generic;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
	public List<string> ReceivedEvents { get; } = new List<string>();
	readonly FsmVariables variables = new FsmVariables();

	public FsmVariables FsmVariables { get { return variables; } }

	public void SendEvent(string eventName)
	{
		ReceivedEvents.Add(eventName);
		Debug.Log("[PlayMaker] " + name + " got event " + eventName);
	}

	// Sends the event to every FSM in the scene.
	public static void BroadcastEvent(string eventName)
	{
		Debug.Log("[PlayMaker] broadcast " + eventName);
		foreach (PlayMakerFSM fsm in FindObjectsOfType(typeof(PlayMakerFSM))) fsm.SendEvent(eventName);
	}
}

public class FsmVariables
{
	readonly Dictionary<string, FsmInt> ints = new Dictionary<string, FsmInt>();

	public FsmInt GetFsmInt(string name)
	{
		FsmInt v;
		if (!ints.TryGetValue(name, out v)) ints[name] = v = new FsmInt { Name = name };
		return v;
	}
}

public class FsmInt
{
	public string Name;
	public int Value;
}
