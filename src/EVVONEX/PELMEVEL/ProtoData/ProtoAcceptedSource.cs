/*
 * Lists proto data source formats; cMaxCount is 2, the entry count.
 */
namespace EVVONEX.PELMEVEL.ProtoData
{
    public enum ProtoAcceptedSource
    {
        Crf,
        Json,
        cMaxCount,
    }
}
