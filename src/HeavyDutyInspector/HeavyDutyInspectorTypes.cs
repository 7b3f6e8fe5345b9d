/*
 * Inspector option enums for alignment, comment message type, asset path format and box or line
 * style.
 */
namespace HeavyDutyInspector
{
	public enum Alignment
	{
		Left = 0,
		Center = 1,
		Right = 2,
	}

	public enum CommentType
	{
		Error = 0,
		Info = 1,
		None = 2,
		Warning = 3,
	}

	public enum PathOptions
	{
		RelativeToAssets = 0,
		RelativeToResources = 1,
		FilenameOnly = 2,
	}

	public enum Style
	{
		Box = 0,
		Line = 1,
	}
}
