/*
 * ReplaceFirst swaps only the first occurrence, so "a/b/b" with "b" replaced by "c" gives "a/c/b".
 * TrimStart strips a prefix repeatedly, so trimming "/" from "//x" gives "x".
 */
using System;

namespace Prirador.BackupAndRecovery.Core.Extensions
{
    public static class StringExtensionMethods
    {
        public static string ReplaceFirst(this string text, string search, string replace)
        {
            int pos = text.IndexOf(search);
            if (pos < 0)
            {
                return text;
            }

            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }

        public static string TrimStart(this string target, string trimString)
        {
            string result = target;
            // An empty trimString must return early: every string starts with "", so the loop
            // would never end.
            if (string.IsNullOrEmpty(trimString))
            {
                return result;
            }
            while (result.StartsWith(trimString))
            {
                result = result.Substring(trimString.Length);
            }
            return result;
        }
    }
}
