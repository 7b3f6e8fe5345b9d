using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
using UnityEngine.UI;
#endif


[ExecuteInEditMode]
public class UIEditorHelper : MonoBehaviour {

	protected virtual void OnEnable()
	{
	}

    public void AutoAddToCanvas()
    {
    }
}
