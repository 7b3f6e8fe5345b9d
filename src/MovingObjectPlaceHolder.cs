/*
 * A placeholder whose per-instance startup step does nothing.
 */
using UnityEngine;

public class MovingObjectPlaceHolder : BasePlaceHolder
{
    public override void CustomStartup(GameObject instance)
    {
    }
}
