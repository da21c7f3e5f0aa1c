/*
 * Supplies en-GB text pairs, each pairing a US spelling with its British spelling.
 */
namespace Manager.Globalization
{
    using System;

    public static partial class Translations
    {
        public static Tuple<string, string>[] en_GB
        {
            get
            {
                // Each access builds a new array, so one caller's changes never reach another
                // caller.
                return new Tuple<string, string>[] { new Tuple<string, string>("Customize", "Customise") };
            }
        }
    }
}
