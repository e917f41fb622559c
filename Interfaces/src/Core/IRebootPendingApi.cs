/*
 * Exposes a readable and writable flag for whether a reboot is pending.
 */
namespace Interfaces.Core
{
    public interface IRebootPendingApi
    {
        bool IsRebootPending { get; set; }
    }
}
