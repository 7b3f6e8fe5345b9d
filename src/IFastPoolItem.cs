/// <summary>
/// Declares hooks for a pooled item when cloned, fast-instantiated or fast-destroyed.
/// </summary>
public interface IFastPoolItem
{
	void OnCloned();
	void OnFastInstantiate();
	void OnFastDestroy();
}
