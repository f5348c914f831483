namespace UnityFramework
{
	/// <summary>
	/// The game mode its currently running in.
	/// </summary>
	public enum GameMode
	{
		/// <summary>
		/// Campaign is 0, the default of an unset GameMode field.
		/// </summary>
		Campaign,
		Survival
	}
}
