using System;

namespace Obdenix.Runtime
{
    public static class BacNetExtensions
    {
        /// <summary>
        /// Converts an upper-case, underscore-separated string to Pascal Case.
        /// e.g. "PRESENT_VALUE" becomes "PresentValue"
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string ToPascalCase(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            // Separators are dropped, including repeated or leading ones: "__A_B" gives "AB".
            string[] words = input.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < words.Length; i++)
            {
                // Each word is lowercased and then its first letter is raised, so the result does
                // not depend on the input's casing.
                string word = words[i].ToLower();
                words[i] = char.ToUpper(word[0]) + word.Substring(1);
            }
            return string.Join("", words);
        }
    }
}
