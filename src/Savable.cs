/// <summary>
/// Saves to and loads from JSONObject data by id; the extension adds merging, version upgrades and
/// a cloud choice.
/// </summary>
public interface Savable
{
	void Save(ref JSONObject data);
	void Load(JSONObject data);
	void ResetSave(ref JSONObject data);
	string SaveId();
}

public interface SavableExt : Savable
{
	void MergeSave(JSONObject dataA, JSONObject dataB);
	JSONObject UpdateSaveVersion(JSONObject data);
	bool UseCloud();
}
