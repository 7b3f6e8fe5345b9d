/*
 * Sticks this object to a collider by creating a FixedJoint, in one of two directions chosen by
 * layer mask. It has no collision callback of its own, so other code must call Join. For forward
 * layers the joint sits on this object, the join event fires, and this object is frozen: its
 * rigidbody, any Chronos timeline rigidbody and optionally its parent's are zeroed and made
 * kinematic. For reverse layers the joint sits on the other object, holding it onto this one, and
 * the joint is counted in AttachedCount. A forward join happens at most once per object, since
 * m_joinToCollider is cleared only in Start.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;


public class JoinTo : MonoBehaviour 
{
	[SerializeField] LayerMask m_joinToLayers ;
    [SerializeField] LayerMask m_reverseJoinToLayers;
    [SerializeField] Collider m_collider;
	/// <summary>
	/// Set by the first forward join; while it is non-null, every later Join call returns at once.
	/// </summary>
	Collider m_joinToCollider;
	Collider m_lastJoinToCollider;

	[SerializeField] bool m_enemyStickToPelvis;
	[SerializeField] bool m_enemyFaceObject;
    [SerializeField] bool m_disableGravityOnStick;
    [SerializeField] bool m_forceYPosOnStick;
    [SerializeField] UnityEngine.Events.UnityEvent m_onJoin = new UnityEngine.Events.UnityEvent();
    [SerializeField] float m_yPosOnStick;
    [SerializeField] float m_attachedOffset;
    [SerializeField] bool m_modifyParentRigidbody = true;
    

    /// <summary>
    /// One entry per reverse join, including joints that already existed on the other object.
    /// </summary>
    List<Joint> m_reverseStuckJoints = new List<Joint>();

    public int AttachedCount { get { return m_reverseStuckJoints.Count;} }
    public float AttachedOffset { get { return m_attachedOffset; } }

    public bool EnemyStickToPelvis { get {return m_enemyStickToPelvis;}}
	public bool EnemyFaceObject { get {return m_enemyFaceObject;}}
    public bool ForceYPosOnStick { get { return m_forceYPosOnStick; } }
    public float YPosOnStick { get { return m_yPosOnStick; } }
    public bool DisableGravityOnStick { get { return m_disableGravityOnStick; } }

    void Start()
	{
		m_joinToCollider = null;
		m_lastJoinToCollider = null;
	}

	public void Join(Collider col)
	{
		if(m_joinToCollider != null || isActiveAndEnabled == false)
			return;

		if(!col.enabled || col.isTrigger)
			return;

		if(col == m_lastJoinToCollider && m_lastJoinToCollider != null)
			return;

		// A layer in neither mask is ignored. A layer in both masks runs the reverse branch, with
		// the joint on the other object, and then the forward branch as well.
		if((m_joinToLayers.value & 1 << (col.gameObject.layer)) == 0 &&  (m_reverseJoinToLayers.value & 1 << (col.gameObject.layer)) == 0)
			return;

        if (col.gameObject.GetComponent<JoinToIgnore>() != null)
            return;

        GameObject from = this.gameObject;
        GameObject to = col.gameObject;

        if ((m_reverseJoinToLayers.value & 1 << (col.gameObject.layer)) != 0)
        {
            from = col.gameObject;
            to = this.gameObject;
        }

        // An existing FixedJoint on the source object is reused as it is, keeping whatever body it
        // was already connected to.
        FixedJoint fJoint = from.GetComponent<FixedJoint>();
        if (fJoint == null)
        {
            fJoint = from.AddComponent<FixedJoint>();
            fJoint.connectedBody = to.GetComponent<Rigidbody>();
            fJoint.enablePreprocessing = false;
            fJoint.enableCollision = false;
        }

        if ((m_reverseJoinToLayers.value & 1 << (col.gameObject.layer)) != 0)
        {
            m_reverseStuckJoints.Add(fJoint);
            // The stat updates only when the parent's name starts with Trident, and it is set to
            // the running count, for example 3 after the third reverse join.
            if (this.transform.parent != null && this.transform.parent.name.StartsWith("Trident"))
                Singleton<StatsManager>.Instance.GetStat("EnemiesOnTrident").SetValue(m_reverseStuckJoints.Count);
        }

        if ((m_joinToLayers.value & 1 << (col.gameObject.layer)) != 0)
        {
            m_joinToCollider = col;
            m_onJoin.Invoke();

            Rigidbody body = GetComponent<Rigidbody>();
            if (body != null)
            {
                body.velocity = Vector3.zero;
                body.isKinematic = true;

                Chronos.Timeline timeline = this.gameObject.GetComponent<Chronos.Timeline>();
                if (timeline != null)
                {
                    timeline.rigidbody.velocity = Vector3.zero;
                    timeline.rigidbody.isKinematic = true;
                }
            }

            // m_modifyParentRigidbody defaults to true, so the parent's body is frozen along with
            // this one unless the option is turned off.
            if (m_modifyParentRigidbody && transform.parent != null)
            {
                Rigidbody tridentBody = transform.parent.GetComponent<Rigidbody>();
                if (tridentBody != null)
                {
                    tridentBody.velocity = Vector3.zero;
                    tridentBody.isKinematic = true;

                    Chronos.Timeline timelineTrident = transform.parent.GetComponent<Chronos.Timeline>();
                    if (timelineTrident != null)
                    {
                        timelineTrident.rigidbody.velocity = Vector3.zero;
                        timelineTrident.rigidbody.isKinematic = true;
                    }
                }
            }


            // Runs the component's FixedUpdate one more time and then removes it, so it no longer
            // acts on the now-kinematic body.
            DontGoThroughThings dontGoThroughThings = this.gameObject.GetComponent<DontGoThroughThings>();
            if (dontGoThroughThings != null)
            {
                dontGoThroughThings.FixedUpdate();
                GameObject.Destroy(dontGoThroughThings);
            }
        }
    }
}
