/*
 * Resolves the display language from the stored language setting.
 */
namespace Manager.Query
{
    using System;
    using System.Linq;
    using Manager.Globalization;

    public static class Language
    {
        // The language chosen in Preferences, else English.
        public static LanguageInfo GetLanguage(ApplicationData objects)
        {
            var language = objects.Get(Guid.Empty).OfType<Manager.Model.Language>().SingleOrDefault(x => x.Key == Serialization.Language);
            // An unset setting, or a name matching no known language, falls back to
            // LanguageInfo.Neutral.
            return LanguageInfo.GetAll().SingleOrDefault(x => language != null && x.Name == language.Value) ?? LanguageInfo.Neutral;
        }
    }
}
