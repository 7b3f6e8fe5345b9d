/*
 * Runs coroutines for code without its own MonoBehaviour by lazily creating one hidden host
 * object, and defines an attribute holding a display name, tooltip and horizontal spacing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace I2
{
	public class CoroutineManager : MonoBehaviour
	{
		static CoroutineManager mInstance = null;

		public static Coroutine Start( IEnumerator coroutine )
		{
			if (mInstance == null)
			{
				GameObject go = new GameObject( "_Coroutiner" );
				go.hideFlags = HideFlags.HideAndDontSave;
				mInstance = go.AddComponent<CoroutineManager>();
				// Persistence across scene loads is requested only in play mode.
				if (Application.isPlaying)
					GameObject.DontDestroyOnLoad( go );
			}
			return mInstance.StartCoroutine( coroutine );
		}
	}

	public class RenameAttribute : PropertyAttribute {
		
		public readonly string Name;
		public readonly string Tooltip;
		public readonly int HorizSpace;
		public RenameAttribute( int hspace, string name, string tooltip=null ) {
			Name = name;
			Tooltip = tooltip;
			HorizSpace = hspace;
		}
		
		/// <summary>
		/// HorizSpace stays 0 with this constructor.
		/// </summary>
		public RenameAttribute( string name, string tooltip=null ) {
			Name = name;
			Tooltip = tooltip;
		}
	}

}
