// Stand-in for Unity's engine: Camera (a perspective projection; nothing is rendered) and Light (not the engine).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        // The first enabled Camera in the scene on an active GameObject tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (var o in FindObjectsOfType(typeof(Camera)))
                    if (o is Camera c && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        // x, y in 0..1 across the view, z the distance in front of the camera.
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = position.z * (float)System.Math.Tan(fieldOfView * System.Math.PI / 360.0);
            float halfWidth = halfHeight * aspect;
            var t = transform;
            return t.position + t.forward * position.z + t.right * ((position.x - 0.5f) * 2f * halfWidth) + t.up * ((position.y - 0.5f) * 2f * halfHeight);
        }
    }

    public class Light : Behaviour { }
}
