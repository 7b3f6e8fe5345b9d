/// <summary>
/// Exposes a single float minimum through the MinVal method.
/// </summary>
public interface IMinVal
{
	float MinVal();
}
