/*
 * Builds a flat decal mesh on the XZ plane, clipped by blocker colliders. It walks the four edges
 * of a rectangle centered on the given position. From the center it raycasts to sample points
 * along each edge, and pulls a point back to where a blocker is hit. It records an outline point
 * and a UV inside the sprite's texture rect for each sample. Then it triangulates the outline and
 * writes the mesh. The coroutine yields a frame before each edge and before building the mesh.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class Decal : LevelSemiPermanent
{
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
    float span = 1f / decalAccuracy;
    // Normalizes the sprite's texture rect into 0 to 1, with y measured from the top. For example,
    // on a 256x256 texture a rect spanning x 64 to 128 and y 192 to 256 gives xMin 0.25, y 0,
    // width 0.25 and height 0.25.
    Rect UVRect = new Rect(decal.textureRect.xMin / decal.texture.width, (decal.texture.height - decal.textureRect.yMax) / decal.texture.height, decal.textureRect.width / decal.texture.width, decal.textureRect.height / decal.texture.height);
    Ray ray;
    Ray2D sideRay;
    ray = new Ray();
    ray.origin = position;
    Vector2 halfExtents = new Vector2(size.x / 2f, size.y / 2f);
    Vector2 topLeft = new Vector2(position.x - halfExtents.x, position.z + halfExtents.y);
    sideRay = new Ray2D();
    sideRay.origin = topLeft;
    sideRay.direction = new Vector2(1f, 0f);
    // The edges are walked top left to top right, then top right down, then bottom right to left,
    // then bottom left up. This forms one continuous outline.
    yield return null;
    this.IterateSubdivisions(points, UVs, size, decalAccuracy, span, ray, sideRay, blockerLayers, topLeft, UVRect);
    sideRay.origin = new Vector2(position.x, position.z) + halfExtents;
    sideRay.direction = new Vector2(0.0f, -1f);
    yield return null;
    this.IterateSubdivisions(points, UVs, size, decalAccuracy, span, ray, sideRay, blockerLayers, topLeft, UVRect);
    sideRay.origin = new Vector2(position.x + halfExtents.x, position.z - halfExtents.y);
    sideRay.direction = new Vector2(-1f, 0.0f);
    yield return null;
    this.IterateSubdivisions(points, UVs, size, decalAccuracy, span, ray, sideRay, blockerLayers, topLeft, UVRect);
    sideRay.origin = new Vector2(position.x - halfExtents.x, position.z - halfExtents.y);
    sideRay.direction = new Vector2(0.0f, 1f);
    yield return null;
    this.IterateSubdivisions(points, UVs, size, decalAccuracy, span, ray, sideRay, blockerLayers, topLeft, UVRect);
    yield return null;
    Triangulator triangulator = new Triangulator(points.ToArray());
    int[] indices = triangulator.Triangulate();
    MeshFilter meshFilter = GetComponent<MeshFilter>();
    meshFilter.mesh.Clear();
    System.Collections.Generic.List<Vector3> vertices = new System.Collections.Generic.List<Vector3>(points.Count);
    // The collected x and z values are written directly as vertex x and z, with y set to 0.
    points.ForEach(p => vertices.Add(new Vector3(p.x, 0.0f, p.y)));
    meshFilter.mesh.SetVertices(vertices);
    meshFilter.mesh.SetUVs(0, UVs);
    meshFilter.mesh.SetTriangles(indices, 0);
  }

  /// <summary>
  /// Appends the samples of one edge to the shared points and UVs lists. lastColliderHit is local,
  /// so the first sample of each edge never merges with the one before it.
  /// </summary>
  private void IterateSubdivisions(System.Collections.Generic.List<Vector2> points, System.Collections.Generic.List<Vector2> UVs, Vector2 size, int decalAccuracy, float span, Ray ray, Ray2D sideRay, LayerMask blockerLayers, Vector2 topLeftForUVCalc, Rect UVRect)
  {
    float distance = 0.0f;
    Collider lastColliderHit = null;
    for (int index = 0; index < decalAccuracy; ++index)
    {
      Vector2 samplePoint = sideRay.GetPoint(distance);
      Vector2 toSample = new Vector2(samplePoint.x - ray.origin.x, samplePoint.y - ray.origin.z);
      RaycastHit hitInfo;
      Vector3 rayDirection = new Vector3();
      rayDirection.x = toSample.x;
      rayDirection.y = 0.0f;
      rayDirection.z = toSample.y;
      float magnitude = rayDirection.magnitude;
      ray.direction = rayDirection;
      Vector2 clippedPoint;
      Collider collider = null;
      // The ray is as long as the distance from the center to the sample, so only a blocker
      // between the two clips the point.
      if (Physics.Raycast(ray, out hitInfo, magnitude, blockerLayers))
      {
        clippedPoint = new Vector2(hitInfo.point.x, hitInfo.point.z);
        collider = hitInfo.collider;
      }
      else
        clippedPoint = samplePoint;
      // Each step covers span times the edge's length. For example, size (2, 1) at accuracy 10
      // steps 0.2 along the top edge, giving samples at 0 to 1.8. The far corner is left for the
      // start of the next edge.
      distance += span * (Mathf.Abs(sideRay.direction.x) * size.x + Mathf.Abs(sideRay.direction.y) * size.y);
      // The y offset is absolute because z decreases away from the top-left corner. The center of
      // the rect maps to the fraction (0.5, 0.5) of UVRect, and v is then flipped.
      Vector2 offsetFromTopLeft = new Vector2(clippedPoint.x - topLeftForUVCalc.x, Mathf.Abs(clippedPoint.y - topLeftForUVCalc.y));
      Vector2 sizeFraction = new Vector2(offsetFromTopLeft.x / size.x, offsetFromTopLeft.y / size.y);
      Vector2 rectOffset = new Vector2(sizeFraction.x * UVRect.width, sizeFraction.y * UVRect.height);
      Vector2 rectUV = new Vector2(rectOffset.x + UVRect.xMin, rectOffset.y + UVRect.yMin);
      Vector2 uv = new Vector2(rectUV.x, 1f - rectUV.y);
      if (points.Count > 1)
      {
        Vector2 lastPoint = points[points.Count - 1];
        Vector2 pointBeforeLast = points[points.Count - 2];
        // If a sample hits the same collider as the previous one and lies on the same horizontal
        // or vertical line as the last two points, it replaces the last point. That keeps each
        // straight run down to its two ends.
        if (collider == lastColliderHit && (Mathf.Approximately(lastPoint.y, clippedPoint.y) && Mathf.Approximately(pointBeforeLast.y, clippedPoint.y) || Mathf.Approximately(lastPoint.x, clippedPoint.x) && Mathf.Approximately(pointBeforeLast.x, clippedPoint.x)))
        {
          points[points.Count - 1] = clippedPoint;
          UVs[UVs.Count - 1] = uv;
          lastColliderHit = collider;
          continue;
        }
      }
      points.Add(clippedPoint);
      UVs.Add(uv);
      lastColliderHit = collider;
    }
  }
}
