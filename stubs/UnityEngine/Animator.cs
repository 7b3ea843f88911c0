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

        // A trigger stays set (GetBool true), as no state machine consumes it.
        public void SetTrigger(string name) => parameters[name] = true;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
    }
}
