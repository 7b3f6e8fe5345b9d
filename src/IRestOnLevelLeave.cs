/// <summary>
/// Declares a single SetToRest method that puts an object to rest.
/// </summary>
interface IRestOnLevelLeave
{
	void SetToRest();
}
