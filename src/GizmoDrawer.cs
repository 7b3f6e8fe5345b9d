/*
 * Draws an editor gizmo in the object's local space as a filled cube or sphere in the chosen
 * color. It is sized to a box or sphere collider on the same object when one exists, with an
 * optional opaque wireframe and icon on top.
 */
using UnityEngine;

public class GizmoDrawer : MonoBehaviour
{
    public enum Shape
    {
        Cube,
        Sphere
    }

    [SerializeField]
    private Shape       m_shape;
    [SerializeField]
    private Color       m_color;
    [SerializeField]
    private bool        m_outline = true;

    [SerializeField]
    private string      m_icon = string.Empty;

    private void OnDrawGizmos()
    {
        // Setting the matrix makes center and size local, so the object's position, rotation and
        // scale apply to the drawn shape just as they do to its collider.
        Gizmos.matrix = transform.localToWorldMatrix;

        // draw the object where it will be (accounting for collider weirdness)
        Vector3 center = Vector3.zero;
        Vector3 size = Vector3.one;
        BoxCollider boxColly = gameObject.GetComponent<BoxCollider>();
        if( boxColly != null )
        {
            center = boxColly.center;
            size = boxColly.size;
        }
        // This check runs after the box check, so when both colliders exist the sphere wins. Its
        // radius is copied into every axis of size.
        SphereCollider sphereColly = gameObject.GetComponent<SphereCollider>();
        if( sphereColly != null )
        {
            center = sphereColly.center;
            size = Vector3.one * sphereColly.radius;
        }

        if( m_icon != string.Empty )
        {
            Gizmos.DrawIcon( center, m_icon, false );    
        }

        Gizmos.color = m_color;

        switch( m_shape )
        {
            case Shape.Cube:
                Gizmos.DrawCube( center, size );
                break;
            case Shape.Sphere:
                // The sphere's radius comes from size.x, so with no collider the radius is 1, a
                // sphere twice the width of the default unit cube. With a box collider and the
                // Sphere shape, the box's x size becomes the radius.
                Gizmos.DrawSphere( center, size.x );
                break;
        }

        if( m_outline )
        {
            Color outlineCol = m_color;
            // Alpha is forced to 1 so the outline stays fully visible even when the fill color is
            // translucent.
            outlineCol.a = 1;
            Gizmos.color = outlineCol;

            switch( m_shape )
            {
                case Shape.Cube:
                    Gizmos.DrawWireCube( center, size );
                    break;
                case Shape.Sphere:
                    Gizmos.DrawWireSphere( center, size.x );
                    break;
            }
        }
    }
}
