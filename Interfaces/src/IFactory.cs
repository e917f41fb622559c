using System.Threading.Tasks;

namespace Interfaces
{
    /// <summary>
    /// Asynchronous factories, with or without creation arguments.
    /// </summary>
    public interface IFactoryAsync<Tobj>
    {
        Task<Tobj> CreateAsync();
    }

    public interface IFactoryAsync<Tobj, Yargs>
    {
        Task<Tobj> CreateAsync(Yargs args);
    }

    /// <summary>
    /// Covariant in the product and contravariant in the argument, so implementations can be
    /// assigned to wider types.
    /// </summary>
    public interface IFactory<out Tobj, in Yargs>
    {
        Tobj Create(Yargs args);
    }
}
