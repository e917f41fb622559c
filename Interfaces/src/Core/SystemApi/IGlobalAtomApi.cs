/*
 * Finds, sets and deletes global atoms by name; lookups and sets return a GlobalAtom.
 */
namespace Interfaces.Core.SystemApi
{
    public interface IGlobalAtomApi
    {
        void DeleteAtom(string name);

        GlobalAtom FindAtom(string name);

        GlobalAtom SetAtom(string name);
    }
}
