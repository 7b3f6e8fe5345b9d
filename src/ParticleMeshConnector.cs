/*
 * Gives a mesh, mesh renderer or skinned mesh renderer to the particle systems on this object and
 * its children. Each overload changes only the systems whose shape type matches what is passed in,
 * and leaves the rest alone. Setting a field on the shape module writes straight through to its
 * particle system.
 */
using UnityEngine;

public class ParticleMeshConnector : MonoBehaviour
{
    public void Connect(Mesh mesh) {
        // This search covers the object itself and its active children.
        ParticleSystem[] particles = gameObject.GetComponentsInChildren<ParticleSystem>();
        foreach(ParticleSystem p in particles) {
            if(p.shape.shapeType == ParticleSystemShapeType.Mesh) {
                ParticleSystem.ShapeModule shape = p.shape;
                shape.mesh = mesh;
            }
        }
    }

    public void Connect(MeshRenderer meshRenderer) {
        ParticleSystem[] particles = gameObject.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem p in particles) {
            if (p.shape.shapeType == ParticleSystemShapeType.MeshRenderer) {
                ParticleSystem.ShapeModule shape = p.shape;
                shape.meshRenderer = meshRenderer;
            }
        }
    }

    public void Connect(SkinnedMeshRenderer skinnedMeshRenderer) {
        ParticleSystem[] particles = gameObject.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem p in particles) {
            if (p.shape.shapeType == ParticleSystemShapeType.SkinnedMeshRenderer) {
                ParticleSystem.ShapeModule shape = p.shape;
                shape.skinnedMeshRenderer = skinnedMeshRenderer;
            }
        }
    }
}
