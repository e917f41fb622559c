/*
 * A Flags enum, so members combine bitwise; None is the implicit zero.
 */
using System;

namespace Interfaces.Core.DowngradeGuard
{
    [Flags]
    public enum DowngradeRequiredFeatures
    {
        None
    }
}
