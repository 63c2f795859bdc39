/// <summary>
/// Named only by a "using static" line in controls.cs; no member of it is used, since
/// DataPersistenceManager does its own file work.
/// </summary>
public static class FileManager
{
}
