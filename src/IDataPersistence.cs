/// <summary>
/// Implemented by MonoBehaviours that put their state into a save and take it back.
/// DataPersistenceManager finds them with FindObjectsOfType and calls SaveData on every
/// save and LoadData after a saved level has started.
/// </summary>
public interface IDataPersistence
{
    void LoadData(ref GameData data);
    void SaveData(ref GameData data);
}
