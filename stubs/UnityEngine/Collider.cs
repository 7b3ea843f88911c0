// Stand-in for Unity's engine: Collider, BoxCollider, Rigidbody, Collision (state only; no physics runs) (not the engine).
namespace UnityEngine
{
    public class Collider : Component
    {
        bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public bool useGravity = true;
        public bool isKinematic;

        // An impulse of force * deltaTime: the velocity changes as one physics step would change it.
        public void AddForce(Vector3 force) { if (!isKinematic) velocity = velocity + force * (Time.deltaTime / mass); }
    }

    // What OnCollisionEnter receives.
    public class Collision
    {
        public Collision(Collider collider) { this.collider = collider; }
        public Collider collider { get; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.GetComponent<Rigidbody>() : null;
    }
}
