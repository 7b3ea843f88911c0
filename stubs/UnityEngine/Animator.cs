// Stand-in for Unity's engine: Animator (keeps its parameters; no animation runs) (not the engine).
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // Kept beside the component, not in a field, so that a copy made by Instantiate starts with its own.
        static readonly ConditionalWeakTable<Animator, Dictionary<string, object>> all = new ConditionalWeakTable<Animator, Dictionary<string, object>>();
        Dictionary<string, object> parameters => all.GetValue(this, _ => new Dictionary<string, object>());

        // A trigger stays set (GetBool true) until ResetTrigger, as no state machine consumes it.
        public void SetTrigger(string name) => parameters[name] = true;
        public void ResetTrigger(string name) => parameters[name] = false;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
    }
}
