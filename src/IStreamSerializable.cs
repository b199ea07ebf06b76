/*
 * Contract for saving and loading an object through binary streams.
 */
using System.IO;

public interface IStreamSerializable
{
    void Save(BinaryWriter writer);
    void Load(BinaryReader reader);
}
