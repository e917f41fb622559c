/*
 * A DISM progress callback receiving current and total counts plus a native-sized userData value.
 */
namespace Interfaces.Dism
{
    public delegate void DismProgressCallback(uint current, uint total, nint userData);
}
