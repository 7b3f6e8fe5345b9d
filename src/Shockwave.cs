/*
 * Draws an expanding ring, shortened wherever walls block it, and keeps a ring of trigger boxes
 * matching the drawn pieces. Each FixedUpdate advances a timer on the Chronos timeline, grows the
 * radius and calls CalculateVerts to raycast outward at m_detail evenly spaced angles. The open
 * angles are gathered into runs of inner/outer point pairs, and each run is recorded in
 * submeshEndVertices as one submesh. LateUpdate then turns those shared lists into triangle strips
 * on a main mesh and a lowered echo mesh. Once the timer passes the growth time, the object is
 * handed back to its pool.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(Chronos.Timeline))]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(PooledObject))]
public class Shockwave : MonoBehaviour, IFastPoolItem
{
	/// <summary>
	/// Vertex range of one submesh: begin is the first index and end is one past the last. While a
	/// run is still open, end holds -1.
	/// </summary>
	private class PairOfInt
	{
		public int begin;
		public int end;

		public PairOfInt (int begin, int end)
		{
			this.begin = begin;
			this.end = end;
		}
	}

	[SerializeField]
	private float m_endRadius = 3f;
    [SerializeField]
	private float m_startRadius = 0f;
	[SerializeField]
	private float m_width = 0.1f;
	/// <summary>
	/// Taken off m_width to get each collider's thickness, never below zero. With the defaults, 0.1
	/// - 0.02 gives 0.08.
	/// </summary>
	[Tooltip("Don't go crazy with this value or it will make the collision too obviously different")]
	[SerializeField]
	private float m_lenience = 0.02f;
    [SerializeField]
    private float m_echoWidth = 0.1f;
	[SerializeField]
    private float m_growthTime = 1f;
    [SerializeField]
    private int m_detail = 30;
	[SerializeField]
	private int m_damage;
    [SerializeField]
    private float m_pushForce = 2f;
    [SerializeField]
    private bool m_drawEcho = true;
    [UnityEngine.Serialization.FormerlySerializedAs("m_material")]
    [SerializeField]
    private Material m_mainMaterial;
    [SerializeField]
    private Material m_echoMaterial;
    [SerializeField]
    private float m_echoYOffset = -0.01f;

    [SerializeField]
    private MeshRenderer m_mainMeshRenderer;
    [SerializeField]
    private MeshRenderer m_echoMeshRenderer;
    [SerializeField]
    private MeshFilter m_mainMeshFilter;
    [SerializeField]
    private MeshFilter m_echoMeshFilter;

    /// <summary>
    /// One trigger box per angle step. CalculateVerts reads m_colliders[z] for every z below
    /// m_detail, so any child colliders already in the prefab must number at least m_detail.
    /// </summary>
    private BoxCollider[] m_colliders;
    [SerializeField]
    private UnityEvent m_onTouch;

    private float m_timer;
    private float m_currentRadius;
	private Chronos.Timeline m_timeline;
 
    /// <summary>
    /// These four lists are filled by CalculateVerts in FixedUpdate and read by LateUpdate. For
    /// every open angle, mainPoints and echoPoints each gain two entries, so they always have the
    /// same count as UVs.
    /// </summary>
    private List<Vector2> mainPoints;
	private List<Vector2> echoPoints;
	private List<PairOfInt> submeshEndVertices;
    private List<Vector2> UVs;
    private LayerMask m_blockerMask;

    public int Damage {
        get {
            return m_damage;
        }
    }

    /// <summary>
    /// Reuses Awake for clones; the m_timeline guard there makes the setup run only once.
    /// </summary>
    public void OnCloned ()
    {
        Awake();
    }

    private void Awake()
	{
        // A non-null timeline means setup has already run, so a second call returns before it
        // allocates lists or spawns colliders again.
        if (m_timeline != null)
        {
            return;
        }

        m_blockerMask = LayerMask.GetMask("Walls", "SeeThroughObject", "TargetableDestructible");

        m_timeline = GetComponent<Chronos.Timeline>();

        mainPoints = new List<Vector2>(m_detail * 2 + 2);
        echoPoints = new List<Vector2>(mainPoints.Capacity);
        UVs = new List<Vector2>(m_detail * 2 + 2);
		submeshEndVertices = new List<PairOfInt>();

        float angle = Mathf.PI * 2 / m_detail;

        m_colliders = GetComponentsInChildren<BoxCollider>();

        // When the prefab holds no child BoxColliders, m_detail trigger children are built here.
        // Their width (x) starts at zero and is set each step once their segment is placed.
        if (m_colliders.Length == 0)
        {
            m_colliders = new BoxCollider[m_detail];

            for (int i = 0; i < m_detail; i++)
            {
                GameObject go = new GameObject(name + "Collider" + i, new Type[] { typeof(BoxCollider) });
                
                m_colliders[i] = go.GetComponent<BoxCollider>();
                m_colliders[i].isTrigger = true;

                m_colliders[i].size = new Vector3(0, 1, Mathf.Max(m_width-m_lenience, 0));

                // Turned to the middle of step i, angle*(i+0.5), which lines each box up with the
                // segment drawn between angle i and angle i+1.
                go.transform.localRotation = Quaternion.AxisAngle(Vector3.up, angle * (i+0.5f));
                go.transform.SetParent(transform);
                go.layer = gameObject.layer;
                go.tag = gameObject.tag;
            }
        }
        OnFastInstantiate();
	}

    /// <summary>
    /// Puts a pooled instance back to zero radius with empty meshes and every collider off. It is
    /// also called at the end of Awake for the first spawn.
    /// </summary>
    public void OnFastInstantiate()
    {
        m_timer = 0;
        m_currentRadius = 0;

        m_mainMeshFilter.mesh.Clear();
        m_echoMeshFilter.mesh.Clear();

        mainPoints.Clear();
        echoPoints.Clear();
        UVs.Clear();
        submeshEndVertices.Clear();

        for (int i = 0; i < m_colliders.Length; i++)
        {
            m_colliders[i].gameObject.SetActive(false);
        }

        // Sets the echo renderer just below the main one, by m_echoYOffset, so the two overlapping
        // meshes do not fight for depth.
        m_echoMeshRenderer.transform.position = new Vector3(m_mainMeshRenderer.transform.position.x,
            m_mainMeshRenderer.transform.position.y + m_echoYOffset,
            m_mainMeshRenderer.transform.position.z);
    }

    public void OnFastDestroy()
    {
    }

	private void FixedUpdate()
	{
		m_timer += m_timeline.fixedDeltaTime;
        // Lerp clamps its fraction to 0..1. With start 0, end 3 and growthTime 1, a timer of 0.5
        // gives a radius of 1.5.
        m_currentRadius = Mathf.Lerp(m_startRadius, m_endRadius, m_timer / m_growthTime);

		// The check comes after the timer step, so the last frame of growth is never built; the
		// object goes back to the pool instead.
		if (m_timer >= m_growthTime) {
            GetComponent<PooledObject>().FastDestroy();
            return;
        }

        mainPoints.Clear();
        echoPoints.Clear();
        UVs.Clear();
        submeshEndVertices.Clear();

        bool connectEnds;

        // The main band runs from the current radius out to current + m_width. The echo band
        // starts m_echoWidth inside the current radius and shares the main band's outer points.
        float majorRadius = m_currentRadius + m_width;
        float echoRadius = m_currentRadius - m_echoWidth;

        CalculateVerts(majorRadius, m_currentRadius, echoRadius, m_detail, m_blockerMask, out connectEnds);

        // Closes the ring by repeating the first inner/outer pair after the last one and
        // stretching the last run to include them. The collider for the closing segment is always
        // the final one in m_colliders.
        if (connectEnds)
        {
            mainPoints.AddRange(mainPoints.GetRange(0, 2));
            echoPoints.AddRange(echoPoints.GetRange(0, 2));
            UVs.AddRange(UVs.GetRange(0, 2));
            submeshEndVertices[submeshEndVertices.Count-1].end += 2;

            float angle = Mathf.PI * 2 / m_detail;

            BoxCollider lastCol = m_colliders[m_colliders.Length - 1];
            // Averages the four corners of the closing quad to get the box centre, in local space,
            // since points are stored relative to the ring centre.
            Vector2 pos = (mainPoints[mainPoints.Count-1] + mainPoints[mainPoints.Count-2] + mainPoints[mainPoints.Count-3] + mainPoints[mainPoints.Count-4])/4.0f;
            lastCol.transform.localPosition = new Vector3(pos.x, 0, pos.y);
            Vector3 tempScale;
            tempScale = lastCol.size;
            tempScale.x = angle * majorRadius;
            tempScale.z = Mathf.Max(m_width - m_lenience, 0);
            lastCol.size = tempScale;
            lastCol.gameObject.SetActive(true);
        }
    }

    private void LateUpdate()
    {
        m_mainMeshFilter.mesh.Clear();
        m_echoMeshFilter.mesh.Clear();

        // When mainPoints is empty, both meshes end up cleared with no submeshes, and the
        // materials and echo visibility stay as they were.
        m_mainMeshFilter.mesh.subMeshCount = m_echoMeshFilter.mesh.subMeshCount = submeshEndVertices.Count;

        if (mainPoints.Count > 0)
        {
            Material[] propagatedMat = new Material[submeshEndVertices.Count];
            Material[] echoMat = new Material[submeshEndVertices.Count];

            Material[] prevMat = m_mainMeshRenderer.materials;
            Material[] prevEchoMat = m_echoMeshRenderer.materials;

            for (int i = 0; i < propagatedMat.Length; ++i)
            {
                propagatedMat[i] = m_mainMaterial;
                echoMat[i] = m_echoMaterial;
            }

            // Each submesh needs its own material slot, so the array is rebuilt every frame to
            // match the submesh count.
            m_mainMeshRenderer.materials = propagatedMat;

            int j = 0;

            // Carries over by index the colors the previous frame's materials had. Any slot beyond
            // the old count takes the color of slot 0.
            for (j = 0; j < prevMat.Length && j < m_mainMeshRenderer.materials.Length; ++j)
            {
                
                m_mainMeshRenderer.materials[j].color = prevMat[j].color;
            }
            for(; j < m_mainMeshRenderer.materials.Length; ++j)
            {
                m_mainMeshRenderer.materials[j].color = m_mainMeshRenderer.materials[0].color;
            }

            // The replaced material instances are destroyed so they do not pile up frame after
            // frame.
            foreach (Material oldMat in prevMat)
            {
                Destroy(oldMat);
            }

            m_echoMeshRenderer.materials = echoMat;

            for (j = 0; j < m_echoMeshRenderer.materials.Length; ++j)
            {
                m_echoMeshRenderer.materials[j].color = m_mainMeshRenderer.materials[j].color;
            }

            foreach (Material oldEchoMat in prevEchoMat)
            {
                Destroy(oldEchoMat);
            }

            List<Vector3> vertices = new List<Vector3>(mainPoints.Count);

            //convert 2d to 3d
            mainPoints.ForEach(p => vertices.Add(new Vector3(p.x, 0, p.y)));

            m_mainMeshFilter.mesh.SetVertices(vertices);

            m_mainMeshFilter.mesh.SetUVs(0, UVs);

            vertices = new List<Vector3>(echoPoints.Count);

            echoPoints.ForEach(p => vertices.Add(new Vector3(p.x, 0, p.y)));

            m_echoMeshFilter.mesh.SetVertices(vertices);

            m_echoMeshFilter.mesh.SetUVs(0, UVs);

            int index = 0;

            for (int i = 0; i < submeshEndVertices.Count; ++i)
            {
                index = submeshEndVertices[i].begin;
                // A strip of n vertices holds n-2 triangles. A run from a single open angle has
                // only 2 vertices and is skipped.
                int lengthOfVert = submeshEndVertices[i].end - submeshEndVertices[i].begin - 2;

                if(lengthOfVert < 1)
                {
                    continue;
                }

                int[] tris = new int[lengthOfVert * 3];
                // The two windings alternate because iter starts at begin, which is always even,
                // and grows by 3 each time. For begin=4 and end=10 this gives (4,5,6), (6,5,7),
                // (6,7,8) and (8,7,9).
                int[][] pieces = {new int[]{0,1,2},
                    new int[]{1,0,2}};
                int iter = index;

                for(int t = 0; t < tris.Length; t+=3)
                {
                    int[] actual = pieces[iter%2];
                    int offset = t/3 + index;
                    tris[0 + t] = actual[0]+offset;
                    tris[1 + t] = actual[1]+offset;
                    tris[2 + t] = actual[2]+offset;

                    iter+=3;
                }

                m_mainMeshFilter.mesh.SetTriangles(tris, i);
                m_echoMeshFilter.mesh.SetTriangles(tris, i);
            }

            if (m_drawEcho)
            {
                m_echoMeshRenderer.enabled = true;
            }
            else
            {
                m_echoMeshRenderer.enabled = false;
            }
        }
    }

	/// <summary>
	/// Rebuilds the shared point, UV and submesh lists for one radius and updates the collider of
	/// each segment. It reports through connectEnds whether the first and last open angles can be
	/// joined.
	/// </summary>
	private void CalculateVerts(float outerRadius, float innerRadius, float echoRadius, int accuracy, LayerMask blockerLayers, out bool connectEnds)
	{
		Ray cast = new Ray();
		// Rays are cast at a fixed world height of 0.5 from the ring centre. Stored points are
		// offsets from that origin.
		cast.origin = new Vector3(transform.position.x, 0.5f, transform.position.z);

		float currentAngle = 0;

		float anglePerVertex = Mathf.PI * 2 / accuracy;
		cast.direction = new Vector3(Mathf.Sin(currentAngle), 0, Mathf.Cos(currentAngle));

        connectEnds = true;

        Vector3 temp = new Vector3(0, 0.5f, 0);
		Vector3 dest, toDest;

        Ray backwards = new Ray();

        RaycastHit rch;

        Vector2 vert = new Vector2();
        Vector2 keepPixel = Vector2.zero;

        bool lastCollided = false;

        submeshEndVertices = new List<PairOfInt>();

        mainPoints = new List<Vector2>(accuracy*2);
        echoPoints = new List<Vector2>(mainPoints.Capacity);
        UVs = new List<Vector2>(mainPoints.Capacity);

		for(int z = 0; z < accuracy; ++z)
		{
            cast.direction = new Vector3(Mathf.Sin(currentAngle), 0, Mathf.Cos(currentAngle));
            
            m_colliders[z].gameObject.SetActive(false);

            // lastCollided is true when the previous angle was open and added points. In that case
            // a ray from the previous inner point to the current inner position checks for a wall
            // between them, and a wall found there starts a new run.
            if (lastCollided)
            {
			    temp.x = mainPoints[mainPoints.Count - 2].x + cast.origin.x;
			    temp.z = mainPoints[mainPoints.Count - 2].y + cast.origin.z;

			    dest = cast.origin + cast.direction * innerRadius;
			    toDest = dest - temp;
			    backwards.origin = temp;
			    backwards.direction = toDest;

			    if (lastCollided && Physics.Raycast(backwards, out rch, toDest.magnitude, blockerLayers.value))
			    {
				    lastCollided = false;
			    }
            }

			//see if it actually collides
			RaycastHit hit;
			// A blocked angle adds no points and ends the current run. If the blocked angle is the
			// first one, the ring cannot be closed.
			if(Physics.Raycast(cast, out hit, innerRadius, blockerLayers))
			{
				if(z == 0)
				{
					connectEnds = false;
				}
                lastCollided = false;
            }
            else
            {
                bool wasLastCollided = lastCollided;

                // Starting a run: the previous run is closed at the current count, and the new one
                // begins there.
                if (!lastCollided)
                {
                    if (submeshEndVertices.Count > 0)
                    {
                        submeshEndVertices[submeshEndVertices.Count - 1].end = mainPoints.Count;
                    }
                    submeshEndVertices.Add(new PairOfInt(mainPoints.Count, -1));
                }

                lastCollided = true;
            
			    // Inner point at innerRadius with v=0, outer point at outerRadius with v=1. The
			    // echo gets its own inner point at echoRadius and reuses the same outer point.
			    vert.x = cast.direction.x * innerRadius;
			    vert.y = cast.direction.z * innerRadius;
                mainPoints.Add(vert);
                // u is currentAngle times the arc length of one step at that radius, so the
                // texture runs around the ring.
                keepPixel.x = currentAngle * (anglePerVertex * innerRadius);
                keepPixel.y = 0;
                UVs.Add(keepPixel);
			
                vert.x = cast.direction.x * echoRadius;
                vert.y = cast.direction.z * echoRadius;
                echoPoints.Add(vert);

                vert.x = cast.direction.x * outerRadius;
                vert.y = cast.direction.z * outerRadius;
                mainPoints.Add(vert);
                echoPoints.Add(vert);
                keepPixel.x = currentAngle * (anglePerVertex * outerRadius);
                keepPixel.y = 1;
                UVs.Add(keepPixel);

				if(mainPoints.Count > 2)
				{
                    // Only when the previous angle was open does a segment exist. Its box,
                    // m_colliders[z-1], is centred on the last four points and made as wide as one
                    // step of arc at the outer radius.
                    if (wasLastCollided)
                    {
                        BoxCollider lastCol = m_colliders[z - 1];

                        Vector2 pos = (mainPoints[mainPoints.Count-1] + mainPoints[mainPoints.Count-2] + mainPoints[mainPoints.Count-3] + mainPoints[mainPoints.Count-4])/4.0f;
                        lastCol.transform.localPosition = new Vector3(pos.x, 0, pos.y);
                        Vector3 tempScale;
                        tempScale = lastCol.size;
                        tempScale.x = anglePerVertex * outerRadius;
                        lastCol.size = tempScale;
                        lastCol.gameObject.SetActive(true);
                    }
				}
            }

			currentAngle += anglePerVertex;
		}

        // Checks for a wall along the ray from the last outer point to the first inner point. With
        // fewer than two points the ring is never closed.
        if (connectEnds)
        {
            if (mainPoints.Count > 1)
            {
                temp.x = mainPoints[mainPoints.Count - 1].x + cast.origin.x;
                temp.z = mainPoints[mainPoints.Count - 1].y + cast.origin.z;

                dest = new Vector3(mainPoints[0].x + cast.origin.x, 0.5f, mainPoints[0].y + cast.origin.z);
                toDest = dest - temp;
                backwards.origin = temp;
                backwards.direction = dest - temp;

                if (Physics.Raycast(backwards, out rch, toDest.magnitude, blockerLayers.value))
                {
                    connectEnds = false;
                }
            }
            else
            {
                connectEnds = false;
            }
        }

        // Closes the final run at the total point count. FixedUpdate may stretch it by 2
        // afterwards.
        if(submeshEndVertices.Count > 0)
        {
            submeshEndVertices[submeshEndVertices.Count - 1].end = mainPoints.Count;
        }

    }

    /// <summary>
    /// Points from the given position toward the ring centre, with length m_pushForce. A point
    /// exactly at the centre gives a zero vector.
    /// </summary>
    internal Vector3 ForceAt(Vector3 point)
    {
        return (transform.position - point).normalized*m_pushForce;
    }
}
