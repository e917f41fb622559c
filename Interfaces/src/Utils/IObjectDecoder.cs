/*
 * Converts an object's data to a string through DecodeObjData.
 */
namespace Interfaces.Utils
{
    public interface IObjectDecoder
    {
        string DecodeObjData(object obj);
    }
}
