/*
 * A single check over an IConfig; Validate receives the whole configuration.
 */
namespace Interfaces.Core.Config
{
    public interface IConfigValidationRule
    {
        void Validate(IConfig config);
    }
}
