/*
 * Switches the application's UI text between languages by overwriting the public static string
 * fields of Strings through reflection, and lists the languages that TranslationProgress reports.
 * English is captured once, when the type initializes, so each switch starts again from English
 * before a translation table is applied, and a language missing a string shows it in English.
 */
namespace Manager.Globalization
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;

    public sealed class LanguageInfo
    {
        static readonly FieldInfo[] Fields = typeof(Strings).GetFields(BindingFlags.Public | BindingFlags.Static);

        /// <summary>
        /// Snapshot taken before any UpdateStrings call, in the same order as Fields, so index i
        /// restores field i.
        /// </summary>
        static readonly object[] English = Fields.Select(x => x.GetValue(null)).ToArray();

        static readonly LanguageInfo[] All = TranslationProgress.Stats.Select(x => new LanguageInfo(x.Item1)).ToArray();

        /// <summary>
        /// Single throws unless exactly one entry of the stats is named en-US.
        /// </summary>
        public static readonly LanguageInfo Neutral = All.Single(x => x.Name == "en-US");

        public readonly string Name;

        public readonly string NativeName;

        public readonly string EnglishName;

        LanguageInfo(string name)
        {
            var culture = CultureInfo.GetCultureInfo(name);
            Name = name;
            NativeName = culture.NativeName;
            EnglishName = culture.EnglishName;
        }

        public static IEnumerable<LanguageInfo> GetAll()
        {
            return All;
        }

        // Restores English, then applies the named language's pairs (name of a Strings field, text).
        public static void UpdateStrings(string name)
        {
            for (var i = 0; i < Fields.Length; i++)
                Fields[i].SetValue(null, English[i]);

            // A name such as pt-BR looks up a Translations property named pt_BR; a null or unknown
            // name leaves English in place.
            var table = name == null ? null : typeof(Translations).GetProperty(name.Replace('-', '_'), BindingFlags.Public | BindingFlags.Static);
            if (table == null)
                return;

            foreach (var pair in (Tuple<string, string>[])table.GetValue(null))
                typeof(Strings).GetField(pair.Item1, BindingFlags.Public | BindingFlags.Static)?.SetValue(null, pair.Item2);
        }
    }
}
