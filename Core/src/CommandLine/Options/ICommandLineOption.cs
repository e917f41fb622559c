/*
 * Contract for one command-line option: its names, description, visibility and expected parameter
 * count, with methods to check given parameters and to apply them to an IConfig.
 */
using Interfaces.Core.Config;
using System.Collections.Generic;

namespace Core.CommandLine.Options
{
    public interface ICommandLineOption
    {
        #region Properties

        string Description { get; }
        string FullName { get; }
        IEnumerable<string> ParamsNames { get; }
        int ParamsNumber { get; }
        bool Public { get; }
        string ShortName { get; }

        #endregion Properties

        #region Methods

        void SetConfig(IConfig config, IEnumerable<string> parameters);

        void Validate(IEnumerable<string> parameters);

        #endregion Methods
    }
}
