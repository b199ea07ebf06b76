namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// The kind of proto a unit stands for; the data file sets none, so units keep None.
    /// </summary>
    public enum ProtoType
    {
        None,
    }
}
