using UnityEngine;

//This is a generic script that uses a GUI button to call a public method. 
//Modify or use the method(s) to fit your needs
// Use WASD and mouse to move and shoot

public class GUIResetEXAMPLE : MonoBehaviour 
{	
	// OnGUI is called MANY times per frame, to modify things on the screen such as a button or help text (like in this example)
	void OnGUI() 
	{				
		GUI.Label (new Rect (20, 20, 350, 18), "Use WASD and mouse to move and shoot");
		// GUI.Button returns true only on the event where the click happens, so ResetAll runs once
		// per click even though OnGUI runs several times a frame.
		if (GUI.Button (new Rect (20, 40, 125, 18), "Reset All")) // This is a 2D GUI Button, and when clicked it will call a function from the below script
		{			
			ResetAll();
		}
	}

	// Public voids location below, and every time this is called it will find all scripts containing the method 'ResetFrags' and call it

	public void ResetAll()
	{
		// Only active, loaded FraggedController objects are found, and the scene is searched again
		// on every click.
		FraggedController[] playerScripts =  FindObjectsOfType(typeof(FraggedController)) as FraggedController[];

		foreach (FraggedController item in playerScripts)
		{
			item.ResetFrags();
		}
	}
	
	
	
}
