namespace UnityFramework.Data
{
    /// <summary>
    /// Marks a data transfer object that a state dto wrapper saves and loads.
    /// </summary>
    public interface IStateDto
    {
    }
}
