namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
    /// <summary>
    /// Category names of the data file shared by several proto classes.
    /// </summary>
    public static class ProtoDataCategories
    {
        public const string Skills = "skills";
        public const string SoundSets = "sound_sets";
        public const string Spells = "spells";
        public const string StatUx = "stat_ux";
        public const string Strings = "strings";
        public const string TagUx = "tag_ux";
    }
}
