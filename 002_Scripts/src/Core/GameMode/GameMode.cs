namespace UnityFramework
{
	/// <summary>
	/// The game mode its currently running in.
	/// </summary>
	public enum GameMode
	{
		Development,
		Alpha,
		Beta,
		Release
	}
}
