/*
 * Internal contract to save and load by file name and to create in a directory, all synchronous.
 */
namespace OMN3Core.Maps
{
    using Nito.AsyncEx;
    using OMN3Core.Interfaces;

    internal interface IGB
    {
        void Save(string fileName);
        void Load(string fileName);
        void Create(string directory);
    }
}
