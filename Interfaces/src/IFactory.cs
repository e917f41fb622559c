/*
 * Factory contracts: asynchronous with or without arguments, and synchronous with arguments.
 */
using System.Threading.Tasks;

namespace Interfaces
{
    public interface IFactoryAsync<TProduct>
    {
        Task<TProduct> CreateAsync();
    }

    public interface IFactoryAsync<TProduct, TArgs>
    {
        Task<TProduct> CreateAsync(TArgs args);
    }

    /// <summary>
    /// Variance lets an IFactory&lt;string, object&gt; be used where an IFactory&lt;object,
    /// string&gt; is expected.
    /// </summary>
    public interface IFactory<out TProduct, in TArgs>
    {
        TProduct Create(TArgs args);
    }
}
