// Stand-in for the Houdini Engine for Unity namespace HoudiniEngineUnity: the game only imports it, so it holds no members.
namespace HoudiniEngineUnity
{
	internal static class HEU_Placeholder { }
}
