/*
 * Requests a system restart and returns a bool result.
 */
namespace Interfaces.Core.SystemApi
{
    public interface ISystemRestartApi
    {
        bool RestartSystem();
    }
}
