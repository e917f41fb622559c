/*
 * Parses INF content either from given text and its file path, or from a file path alone.
 */
namespace Interfaces.Core.Inf
{
    public interface IInfParser
    {
        IInfDocument Parse(string text, string filePath);

        IInfDocument Parse(string filePath);
    }
}
