/*
 * Battle command that carries only the QuitingReplay flag.
 */
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
  public sealed class ExitBattleCommand : BattleSimCommand
  {
    public bool QuitingReplay;
  }
}
