/*
 * Turns the outline of a polygon collider into an edge-shaped emitter for this object's particle
 * system, once at Start. It uses the assigned collider, or else the one on the parent sprite shape
 * renderer's object. The mesh is built in world space and offset to cancel this object's
 * transform. The emission rate can follow the collider's area, and the mesh is freed when the
 * component is destroyed.
 */
using UnityEngine;
using UnityEngine.U2D;

namespace Melnelin
{
    public class SpriteShapeParticles : MonoBehaviour
    {
        [SerializeField]
        private bool RateByVolume = true;

        /// <summary>
        /// Particles per second per square unit of collider bounds, used only when RateByVolume is
        /// set.
        /// </summary>
        public float EmitDensity = 0.003f;

        private SpriteShapeRenderer _renderer;
        private ParticleSystem _particles;
        [SerializeField]
        private PolygonCollider2D PolyCollider;
        private Mesh mesh;

        // Start is called before the first frame update
        void Start()
        {
            Generate();
        }
        
        private void Generate()
        {
            _particles = GetComponent<ParticleSystem>();
            SpriteShapeRenderer ssr = GetComponentInParent<SpriteShapeRenderer>();
            if (PolyCollider == null)
            {
                PolyCollider = ssr.GetComponent<PolygonCollider2D>();
            }
            // The original enabled state is kept so the temporary enable below can be undone at
            // the end.
            bool wasEnabled = PolyCollider.enabled;

            transform.position = PolyCollider.transform.position;
            if (!PolyCollider.enabled)
            {
                PolyCollider.enabled = true;
            }
            
            mesh = PolyCollider.CreateMesh(true, true);
            mesh.RecalculateBounds();

            Vector3 angles = transform.eulerAngles;
            Vector3 offset = Quaternion.Euler(-angles) * transform.position; // Rotate the object by inverse angles

            ParticleSystem.ShapeModule shape = _particles.shape;
            shape.shapeType = ParticleSystemShapeType.Mesh;
            shape.meshShapeType = ParticleSystemMeshShapeType.Edge;
            shape.mesh = mesh;
            // Mesh vertices are world positions, so the shape is shifted by the inverse-rotated
            // position and counter-rotated to undo this object's own transform.
            shape.position = -offset;
            shape.rotation = -angles;

            if (RateByVolume)
            {
                ParticleSystem.EmissionModule emission = _particles.emission;
                // This is the area of the axis-aligned bounds, not of the polygon. For example, 10
                // by 4 bounds give 40, and 40 times 0.003 gives 0.12 particles per second.
                float volume = PolyCollider.bounds.size.x * PolyCollider.bounds.size.y;
                emission.rateOverTime = volume * EmitDensity;
            }

            if (!wasEnabled)
            {
                PolyCollider.enabled = false;
            }
        }

        void OnDestroy()
        {
            // The mesh created by CreateMesh belongs to this component, so it is released here.
            Destroy(mesh);
        }
    }

}
