/*
 * DISM log detail levels 0 to 2, each level adding warnings and then info.
 */
namespace Interfaces.Dism
{
    public enum DismLogLevel
    {
        LogErrors = 0,
        LogErrorsWarnings = 1,
        LogErrorsWarningsInfo = 2,
    }
}
