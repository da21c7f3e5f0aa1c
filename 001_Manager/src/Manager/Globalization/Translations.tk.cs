/*
 * Provides tk translations as string pairs, returning a new empty array on every read.
 */
using System;
using System.Resources;

namespace Manager.Globalization {
  public static partial class Translations {
    public static Tuple<string, string>[] tk {
      get {
        return new Tuple<string, string>[] { };
      }
    }
  }
}
