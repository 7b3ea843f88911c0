// Stand-in for Unity's engine: TextAsset (not the engine).
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        // An asset of that name holding those bytes (the host makes the ones a scene references).
        public TextAsset(string name, byte[] bytes = null) { this.name = name; data = bytes ?? new byte[0]; }

        public string text => Encoding.UTF8.GetString(data);
        public byte[] bytes => (byte[])data.Clone();
        public override string ToString() => text;
    }
}
