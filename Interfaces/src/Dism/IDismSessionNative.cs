namespace Interfaces.Dism
{
    /// <summary>
    /// The native DISM session handle behind an IDismSession.
    /// </summary>
    public interface IDismSessionNative
    {
        uint Handle { get; }
    }
}
