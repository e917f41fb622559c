/*
 * Declares a DISM wrapper. Initialize sets the log level and file; an image is mounted to a
 * folder, a session opened on that folder takes drivers through AddDriver, and UnmountImage
 * commits or discards the changes.
 */
namespace Interfaces.Dism
{
    public interface IDismApi
    {
        void AddDriver(IDismSession session, string driverPath, bool forceUnsigned);

        void CloseSession(IDismSession session);

        void Initialize(DismLogLevel logLevel, string logFilePath);

        void MountImage(string imageFilePath, string mountPath, uint imageIndex, DismProgressCallback progressCallback);

        IDismSession OpenSession(string mountPath);

        void UnmountImage(string mountPath, bool commitChanges);

        void UnmountImage(string mountPath, bool commitChanges, DismProgressCallback progressCallback);
    }
}
