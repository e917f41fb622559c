using System.Collections.Generic;
using System.Linq;
using Interfaces.Core.Config;

namespace Core.CommandLine.Options
{
    /// <summary>
    /// Common part of the options: names, help text and parameter names. An option takes as many
    /// parameters as it names, and accepts any of them unless it overrides Validate.
    /// </summary>
    public abstract class CommandLineOption : ICommandLineOption
    {
        protected CommandLineOption(string fullName, string shortName, string description, params string[] paramsNames)
        {
            FullName = fullName;
            ShortName = shortName;
            Description = description;
            ParamsNames = paramsNames;
        }

        public string Description { get; }
        public string FullName { get; }
        public IEnumerable<string> ParamsNames { get; }
        public int ParamsNumber => ParamsNames.Count();
        public bool Public => true;
        public string ShortName { get; }

        public abstract void SetConfig(IConfig config, IEnumerable<string> parameters);

        public virtual void Validate(IEnumerable<string> parameters)
        {
        }
    }
}
