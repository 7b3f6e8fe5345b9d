using System;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class Decal : LevelSemiPermanent
{
  /// <summary>
  /// Builds a floor mesh shaped by the decal's clipped outline, over several frames.
  /// </summary>
  internal void AddDecal(Vector3 position, Sprite decal, Vector2 size, LayerMask blockerLayers, int decalAccuracy, RandomRange rotation)
  {
    this.StartCoroutine(this.SpawnCo(position, decal, size, blockerLayers, decalAccuracy, rotation));
  }

  private System.Collections.IEnumerator SpawnCo(Vector3 position, Sprite decal, Vector2 size, LayerMask blockerLayers, int decalAccuracy, RandomRange rotation)
  {
    System.Collections.Generic.List<Vector2> points = new System.Collections.Generic.List<Vector2>();
    System.Collections.Generic.List<Vector2> UVs = new System.Collections.Generic.List<Vector2>();
    // Each edge is sampled decalAccuracy times. Example: accuracy 10 gives a step of 0.1 of the
    // edge length along the edge ray, measured from its origin.
    float span = 1f / (float) decalAccuracy;
    // The sprite's texture rect in 0 to 1 UVs with the vertical axis flipped. IterateSubdivisions
    // flips it back.
    Rect UVRect = new Rect(decal.textureRect.xMin / decal.texture.width, ((float) decal.texture.height - decal.textureRect.yMax) / (float) decal.texture.height, decal.textureRect.width / (float) decal.texture.width, decal.textureRect.height / (float) decal.texture.height);
    Ray ray;
    Ray2D sideRay;
    ray = new Ray();
    ray.origin = position;
    Vector2 halfExtents = new Vector2(size.x / 2f, size.y / 2f);
    Vector2 topLeft = new Vector2(position.x - halfExtents.x, position.z + halfExtents.y);
    sideRay = new Ray2D();
    sideRay.origin = topLeft;
    sideRay.direction = new Vector2(1f, 0f);
    // One edge per frame spreads the raycast cost across frames.
    yield return (object) null;
    // The edges are walked clockwise in world XZ: top, right, bottom, left. Triangulator receives
    // the points in that order.
    this.IterateSubdivisions(points, UVs, size, decalAccuracy, span, ray, sideRay, (int) blockerLayers, topLeft, UVRect);
    sideRay.origin = new Vector2(position.x, position.z) + halfExtents;
    sideRay.direction = new Vector2(0.0f, -1f);
    yield return (object) null;
    this.IterateSubdivisions(points, UVs, size, decalAccuracy, span, ray, sideRay, (int) blockerLayers, topLeft, UVRect);
    sideRay.origin = new Vector2(position.x + halfExtents.x, position.z - halfExtents.y);
    sideRay.direction = new Vector2(-1f, 0.0f);
    yield return (object) null;
    this.IterateSubdivisions(points, UVs, size, decalAccuracy, span, ray, sideRay, (int) blockerLayers, topLeft, UVRect);
    sideRay.origin = new Vector2(position.x - halfExtents.x, position.z - halfExtents.y);
    sideRay.direction = new Vector2(0.0f, 1f);
    yield return (object) null;
    this.IterateSubdivisions(points, UVs, size, decalAccuracy, span, ray, sideRay, (int) blockerLayers, topLeft, UVRect);
    yield return (object) null;
    Triangulator triangulator = new Triangulator(points.ToArray());
    int[] indices = triangulator.Triangulate();
    MeshFilter component = ((Component) this).GetComponent<MeshFilter>();
    component.mesh.Clear();
    System.Collections.Generic.List<Vector3> vertices = new System.Collections.Generic.List<Vector3>(points.Count);
    // Points are planar XZ and go into the mesh as y 0. The object's position gives the height.
    points.ForEach((Action<Vector2>) (p => vertices.Add(new Vector3(p.x, 0.0f, p.y))));
    component.mesh.SetVertices(vertices);
    component.mesh.SetUVs(0, UVs);
    component.mesh.SetTriangles(indices, 0);
  }

  /// <summary>
  /// Casts from the centre towards each sample point. A hit on a blocker pulls the point in to the
  /// hit, which clips the decal at walls.
  /// </summary>
  private void IterateSubdivisions(System.Collections.Generic.List<Vector2> points, System.Collections.Generic.List<Vector2> UVs, Vector2 size, int decalAccuracy, float span, Ray ray, Ray2D sideRay, LayerMask blockerLayers, Vector2 topLeftForUVCalc, Rect UVRect)
  {
    float distance = 0.0f;
    Collider lastColliderHit = (Collider) null;
    for (int index1 = 0; index1 < decalAccuracy; ++index1)
    {
      Vector2 point1 = sideRay.GetPoint(distance);
      Vector2 vector1 = new Vector2(point1.x - ray.origin.x, point1.y - ray.origin.z);
      RaycastHit hitInfo;
      Vector3 vector3;
      vector3 = new Vector3();
      vector3.x = vector1.x;
      vector3.y = 0.0f;
      vector3.z = vector1.y;
      float magnitude = vector3.magnitude;
      ray.direction = vector3;
      Vector2 point2;
      Collider collider = (Collider) null;
      if (Physics.Raycast(ray, out hitInfo, magnitude, (int) blockerLayers))
      {
        point2 = new Vector2(hitInfo.point.x, hitInfo.point.z);
        collider = hitInfo.collider;
      }
      else
        point2 = point1;
      distance += span * (Mathf.Abs(sideRay.direction.x) * size.x + Mathf.Abs(sideRay.direction.y) * size.y);
      // UV is the point's offset from the top-left corner divided by the decal size, then mapped
      // into the sprite's rect.
      Vector2 vector2_1 = new Vector2(point2.x - topLeftForUVCalc.x, Mathf.Abs(point2.y - topLeftForUVCalc.y));
      Vector2 vector2_2 = new Vector2(vector2_1.x / size.x, vector2_1.y / size.y);
      Vector2 vector2_3 = new Vector2(vector2_2.x * UVRect.width, vector2_2.y * UVRect.height);
      Vector2 vector2_4 = new Vector2(vector2_3.x + UVRect.xMin, vector2_3.y + UVRect.yMin);
      Vector2 vector2_5 = new Vector2(vector2_4.x, 1f - vector2_4.y);
      if (points.Count > 1)
      {
        Vector2 point3 = points[points.Count - 1];
        Vector2 point4 = points[points.Count - 2];
        // Three points in a row on the same collider that share x or y are collinear, so the
        // middle one is replaced rather than kept. This keeps straight runs to two vertices.
        if ((UnityEngine.Object) collider == (UnityEngine.Object) lastColliderHit && (Mathf.Approximately(point3.y, point2.y) && Mathf.Approximately(point4.y, point2.y) || Mathf.Approximately(point3.x, point2.x) && Mathf.Approximately(point4.x, point2.x)))
        {
          points[points.Count - 1] = point2;
          UVs[UVs.Count - 1] = vector2_5;
          lastColliderHit = collider;
          continue;
        }
      }
      points.Add(point2);
      UVs.Add(vector2_5);
      lastColliderHit = collider;
    }
  }
}
