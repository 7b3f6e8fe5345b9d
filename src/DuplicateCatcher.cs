/*
 * Detects, including in edit mode, that this component was copied: at Awake it compares a
 * serialized instance ID with the live one and then calls onDuplicate.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DuplicateCatcher : MonoBehaviour
{
    public delegate void OnDuplicateFunc();

    [HideInInspector]
    [SerializeField]
    private int         instanceID;           //Don't allow editing
    [HideInInspector]
    public OnDuplicateFunc onDuplicate;

    private void Awake()
    {
        // A stored 0 is only taken as a first run. Any other mismatch means the serialized value
        // belonged to another instance, and the callback fires only when the new ID is negative.
        if (instanceID != GetInstanceID())  //First run
        {
            if (instanceID == 0)
                instanceID = GetInstanceID();
            else
            {
                instanceID = GetInstanceID();

                if( instanceID < 0 && onDuplicate != null )
                {
                    onDuplicate();
                }
            }
        }
    }
}
