// Stand-in for the engine's UnityEngine.Gradient (a serialized field type; nothing reads its keys).
using System;

namespace UnityEngine
{
    [Serializable]
    public class Gradient
    {
    }
}
