using UnityEngine;
using Steamworks;

public class SteamScript : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        // Reading the persona name needs the Steam API initialised first, so nothing is logged
        // when Steam isn't running.
        if (SteamManager.Initialized)
        {
            string name = SteamFriends.GetPersonaName();
            Debug.Log(name);
            
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
