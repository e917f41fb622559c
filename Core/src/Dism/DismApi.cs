/*
 * The project's wrapper of Windows' DISM API (dismapi.dll): mounts a WIM image, opens a session on
 * the mount folder, adds drivers to it and unmounts it again. Every native call returns an
 * HRESULT, and a failing one is thrown as the matching exception.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Interfaces.Dism;

namespace Core.Dism
{
    /// <summary>
    /// Each instance method forwards to a native function below and passes the returned HRESULT to
    /// ThrowOnFailure, so a failure surfaces as the exception Marshal.ThrowExceptionForHR maps it
    /// to. The DISM API expects DismInitialize before its other functions, so Initialize has to
    /// come first.
    /// </summary>
    public class DismApi : IDismApi
    {
        private const string DismApiLibrary = "dismapi.dll";

        public void Initialize(DismLogLevel logLevel, string logFilePath)
        {
            // The scratch directory is passed as null, which leaves its choice to DISM.
            ThrowOnFailure(DismInitialize(logLevel, logFilePath, null));
        }

        /// <summary>
        /// Mounts the image read-write, selected by its index.
        /// </summary>
        public void MountImage(string imageFilePath, string mountPath, uint imageIndex, DismProgressCallback progressCallback)
        {
            // The image name is null because DismImageIdentifier.ImageIndex makes DISM select the
            // image by imageIndex; with no cancel event or user data, the mount cannot be
            // cancelled from here.
            ThrowOnFailure(DismMountImage(imageFilePath, mountPath, imageIndex, null, DismImageIdentifier.ImageIndex,
                (uint)DismMountMode.DismReadWrite, IntPtr.Zero, progressCallback, IntPtr.Zero));
            // The native side calls back only while the call lasts.
            GC.KeepAlive(progressCallback);
        }

        public IDismSession OpenSession(string mountPath)
        {
            // Windows directory and system drive are null, so DISM uses its defaults for the image
            // at mountPath; the handle is wrapped in a DismSession whose Close skips a handle it
            // has already closed.
            ThrowOnFailure(DismOpenSession(mountPath, null, null, out uint session));
            return new DismSession(session);
        }

        public void AddDriver(IDismSession session, string driverPath, bool forceUnsigned)
        {
            // forceUnsigned reaches the native side as a four-byte Win32 BOOL, as the MarshalAs on
            // the import requires.
            ThrowOnFailure(DismAddDriver(session.GetNative().Handle, driverPath, forceUnsigned));
        }

        public void CloseSession(IDismSession session)
        {
            // On an already closed session this returns without calling DISM again.
            session.Close();
        }

        public void UnmountImage(string mountPath, bool commitChanges)
        {
            // Unmounts without progress reporting; a null delegate is marshalled as a null
            // function pointer.
            UnmountImage(mountPath, commitChanges, null);
        }

        public void UnmountImage(string mountPath, bool commitChanges, DismProgressCallback progressCallback)
        {
            // Commit writes the changes made in the mount folder back into the image file, while
            // Discard drops them.
            var flag = commitChanges ? DismCommitImageFlag.Commit : DismCommitImageFlag.Discard;
            ThrowOnFailure(DismUnmountImage(mountPath, (uint)flag, IntPtr.Zero, progressCallback, IntPtr.Zero));
            GC.KeepAlive(progressCallback);
        }

        /// <summary>
        /// Lists every image mounted on this machine; the native array is freed before returning.
        /// </summary>
        public static IEnumerable<DismMountedImageInfo> GetMountedImages()
        {
            // DISM allocates the array of count entries itself; it is only read here, and the
            // finally block hands it back to DismDelete even if reading fails.
            ThrowOnFailure(DismGetMountedImageInfo(out IntPtr buffer, out uint count));
            try
            {
                var images = new List<DismMountedImageInfo>();
                // The entries lie back to back, size bytes apart: if size were 40, entry 2 would
                // start at buffer + 80.
                var size = Marshal.SizeOf(typeof(DismMountedImageInfo));
                for (int i = 0; i < count; i++)
                {
                    // PtrToStructure copies each entry into a managed struct, so the list stays
                    // usable after DismDelete frees the buffer.
                    images.Add((DismMountedImageInfo)Marshal.PtrToStructure(buffer + i * size, typeof(DismMountedImageInfo)));
                }

                return images;
            }
            finally
            {
                DismDelete(buffer);
            }
        }

        internal static void ThrowOnFailure(int hresult)
        {
            // A negative HRESULT has its severity bit set and means failure; zero and positive
            // success codes such as S_FALSE pass through.
            if (hresult < 0)
            {
                // -1 keeps an unrelated COM error info of the thread out of the exception.
                Marshal.ThrowExceptionForHR(hresult, new IntPtr(-1));
            }
        }

        #region native

        /// <summary>
        /// Every import loads dismapi.dll only from System32, never from the application folder or
        /// the current directory.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport(DismApiLibrary, CharSet = CharSet.Unicode)]
        private static extern int DismInitialize(DismLogLevel logLevel, string logFilePath, string scratchDirectory);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport(DismApiLibrary, CharSet = CharSet.Unicode)]
        private static extern int DismMountImage(string imageFilePath, string mountPath, uint imageIndex, string imageName,
            DismImageIdentifier imageIdentifier, uint flags, IntPtr cancelEvent, DismProgressCallback progress, IntPtr userData);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport(DismApiLibrary, CharSet = CharSet.Unicode)]
        private static extern int DismOpenSession(string imagePath, string windowsDirectory, string systemDrive, out uint session);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport(DismApiLibrary, CharSet = CharSet.Unicode)]
        private static extern int DismAddDriver(uint session, string driverPath, [MarshalAs(UnmanagedType.Bool)] bool forceUnsigned);

        /// <summary>
        /// Internal rather than private so that DismSession can close its own handle and check the
        /// result with ThrowOnFailure.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport(DismApiLibrary)]
        internal static extern int DismCloseSession(uint session);

        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport(DismApiLibrary, CharSet = CharSet.Unicode)]
        private static extern int DismUnmountImage(string mountPath, uint flags, IntPtr cancelEvent, DismProgressCallback progress, IntPtr userData);

        /// <summary>
        /// No strings cross this call or the next one, so neither import needs a CharSet.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport(DismApiLibrary)]
        private static extern int DismGetMountedImageInfo(out IntPtr mountedImageInfo, out uint count);

        /// <summary>
        /// Frees memory that DISM allocated, such as the mounted-image array; the pointer must not
        /// be read afterwards.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport(DismApiLibrary)]
        private static extern int DismDelete(IntPtr dismStructure);

        #endregion native
    }
}
