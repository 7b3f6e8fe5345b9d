/// <summary>
/// Exposes a single float maximum through the MaxVal method.
/// </summary>
public interface IMaxVal
{
	float MaxVal();
}
