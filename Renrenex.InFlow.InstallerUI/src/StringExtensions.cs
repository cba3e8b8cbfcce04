/*
 * Contains with a caller-chosen StringComparison, using IndexOf: an empty value gives true, and a
 * null original throws.
 */
using System;

namespace Renrenex.InFlow.InstallerUI
{
    internal static class StringExtensions
    {
        public static bool Contains(this string original, string value, StringComparison comparisionType)
        {
            return original.IndexOf(value, comparisionType) >= 0;
        }
    }
}
