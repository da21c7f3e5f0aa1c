namespace Manager.Globalization
{
    using System;

    // Credits of the translation team: (translator's name, language code). The names are not part of this
    // repository, so the list is empty and the translation progress page lists no language.
    public static class Translators
    {
        public static Tuple<string, string>[] Values = new Tuple<string, string>[0];
    }
}
