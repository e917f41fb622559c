/*
 * Declares enums and a sequential struct for DISM native interop; member order sets the numeric
 * values exchanged with native code, so reordering changes meaning.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Core.Dism
{
    #region enums

    internal enum DismImageIdentifier
    {
        ImageIndex,
        ImageName
    }

    internal enum DismCommitImageFlag : uint
    {
        Commit = 0,
        Discard = 1
    }

    #endregion enums

    #region structs

    public enum DismMountMode
    {
        DismReadWrite,
        DismReadOnly
    }

    public enum DismMountStatus
    {
        Ok,
        NeedsRemount,
        Invalid
    }

    /// <summary>
    /// Pack 4 and the Unicode charset make the string fields marshal as wide-character pointers,
    /// laid out in declaration order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct DismMountedImageInfo
    {
        public string MountPath;
        public string ImageFilePath;
        public uint ImageIndex;
        public DismMountMode MountMode;
        public DismMountStatus MountStatus;
    }
    #endregion structs
}
