/*
 * Exposes `so` as a table of string pairs that is always empty, built anew on each read.
 */
namespace Manager.Globalization {
    using System;

    public static partial class Translations {
        public static System.Tuple<string, string>[] so {
            get {
                return new Tuple<string, string>[0];
            }
        }
    }
}
