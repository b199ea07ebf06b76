/*
 * Battle command naming a user-activated ability handle and a source instance id; Save writes base
 * data, a version number, then these two fields, and Load reads them back in the same order.
 */
using System.IO;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
  public sealed class InvokeUserActivatedAbilityCommand : BattleSimCommand
  {
    private const ushort cVersion = 1;

    public int SourceInstanceId = -1;
    public RTSAbilityHandle SourceAbilityHandle = RTSAbilityHandle.Null;

    public InvokeUserActivatedAbilityCommand()
      : base()
    {
    }

    public override void Save(SerializationTypeRegistry registry, BinaryWriter writer)
    {
      base.Save(registry, writer);

      writer.Write(cVersion);

      // Load must read these fields in this same order: handle first, then instance id.
      writer.Write(SourceAbilityHandle);

      writer.WriteNoneOrPositiveInt32(SourceInstanceId);
    }

    public override void Load(SerializationTypeRegistry registry, BinaryReader reader)
    {
      base.Load(registry, reader);

      int version = reader.ReadVersion(cVersion);
      // Version 0 data is rejected: Load asserts and returns, leaving the handle and id at their
      // defaults (Null and -1).
      if (version < 1)
      {
        BFDebug.Assert("This replay is no longer supported");
        return;
      }


      SourceAbilityHandle = reader.Read<RTSAbilityHandle>();

      SourceInstanceId = reader.ReadNoneOrPositiveInt32();
    }
  }
}
