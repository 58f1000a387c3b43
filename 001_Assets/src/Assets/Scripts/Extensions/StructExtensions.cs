/*
 * Tests whether a struct value equals its type's default value.
 */
using System;

namespace Assets.Scripts.Extensions {
  public static class StructExtensions {
    public static bool IsDefault<T>(this T strct) where T : struct
      => strct.Equals(default(T));
  }
}
