/// <summary>
/// Declares copying state from another object of type T.
/// </summary>
interface ICopyable<T>
{
	void Copy(T toCopy);
}
