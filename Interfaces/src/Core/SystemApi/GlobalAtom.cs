/*
 * An immutable pair of a global atom's ushort id and its name, both set once in the constructor.
 */
namespace Interfaces.Core.SystemApi
{
    public class GlobalAtom
    {
        public GlobalAtom(ushort atomId, string name)
        {
            Id = atomId;
            Name = name;
        }

        public ushort Id { get; }

        public string Name { get; }
    }
}
