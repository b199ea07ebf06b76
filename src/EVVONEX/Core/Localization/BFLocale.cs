namespace EVVONEX.Core.Localization
{
    // Enumerates the localizations available in the current application version.

    public enum BFLocale
    {
        English,
        French,
        Italian,
        German,
        Spanish,
        /// <summary>
        /// Count is not a locale. It holds the number of locales and must stay last.
        /// </summary>
        Count,
    }
}
