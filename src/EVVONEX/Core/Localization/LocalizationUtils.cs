/*
 * Converts between the BFLocale enum, two-letter language prefixes, culture names and Unity's
 * SystemLanguage using plain switches. Any value outside the five handled languages falls back to
 * English.
 */
using UnityEngine;

namespace EVVONEX.Core.Localization
{
    public class LocalizationUtils
    {
        /// <summary>
        /// This is the inverse of PrefixToLocale for the five handled locales, so
        /// PrefixToLocale(LocaleToPrefix(BFLocale.German)) yields German again.
        /// </summary>
        public static string LocaleToPrefix(BFLocale locale)
        {
            switch (locale)
            {
                case BFLocale.English:
                    return "en";
                case BFLocale.German:
                    return "de";
                case BFLocale.French:
                    return "fr";
                case BFLocale.Italian:
                    return "it";
                case BFLocale.Spanish:
                    return "es";
                default:
                    // Unhandled locales share English's prefix, so PrefixToLocale turns them back
                    // into English rather than the original value.
                    return "en";
            }
        }

        /// <summary>
        /// Returns a language-region name such as "de-DE" for German. The French result "fr-FR" is
        /// the name that FormatNumber in LocalizedString compares against.
        /// </summary>
        public static string LocaleToCultureInfo(BFLocale locale)
        {
            switch (locale)
            {
                case BFLocale.English:
                    return "en-US";
                case BFLocale.German:
                    return "de-DE";
                case BFLocale.Italian:
                    return "it-IT";
                case BFLocale.French:
                    return "fr-FR";
                case BFLocale.Spanish:
                    return "es-ES";
                default:
                    return "en-US";
            }
        }

        public static BFLocale PrefixToLocale(string prefix)
        {
            // Matching is exact and case-sensitive, so "EN" or "en-US" fall through to English.
            switch (prefix)
            {
                case "en":
                    return BFLocale.English;
                case "de":
                    return BFLocale.German;
                case "fr":
                    return BFLocale.French;
                case "it":
                    return BFLocale.Italian;
                case "es":
                    return BFLocale.Spanish;
                default:
                    return BFLocale.English;
            }
        }

        public static BFLocale SystemLanguageToLocale(SystemLanguage lang)
        {
            // Every system language other than these four, including English itself, maps to
            // English.
            switch (lang)
            {
                case SystemLanguage.French:
                    return BFLocale.French;
                case SystemLanguage.German:
                    return BFLocale.German;
                case SystemLanguage.Italian:
                    return BFLocale.Italian;
                case SystemLanguage.Spanish:
                    return BFLocale.Spanish;
                default:
                    return BFLocale.English;
            }
        }
    }
}
