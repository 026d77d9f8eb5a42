/*
 * Generates a random password from the first length characters of the Base64 encoding of
 * cryptographically random bytes, then overwrites symbolCount distinct positions with punctuation.
 * A second random buffer holds, for each symbol, one byte that picks the symbol and one that picks
 * its position among the positions not yet replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace DirectorySync
{
    public static class RandomPasswordGenerator
    {
        public static string ExtraCharacters;

        public static string GeneratePassword(int length, int symbolCount)
        {
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                // Each Base64 character carries 6 bits, so rounding length*6 up to whole bytes
                // gives at least length unpadded characters; length 10 gives 8 bytes and 12
                // characters.
                byte[] randomBytes = ByteArrayFactory.CreateArray((length * 6 + 7) / 8);

                rng.GetBytes(randomBytes);
                char[] chars = Convert.ToBase64String(randomBytes).Substring(0, length).ToCharArray();

                if ((symbolCount > 0))
                {
                    randomBytes = ByteArrayFactory.CreateArray(symbolCount * 2);
                    rng.GetBytes(randomBytes);

                    List<int> integers = Enumerable.Range(0, length).ToList();

                    for (int i = 0; i < symbolCount; i++)
                    {
                        char symbol = "!@#$%^&*()_-[{]};:<>|.?"[randomBytes[i] % "!@#$%^&*()_-[{]};:<>|.?".Length];
                        int index = randomBytes[i + symbolCount] % integers.Count;
                        int pos = integers[index];
                        // Removing the used position keeps replacements distinct; a symbolCount
                        // above length empties the list and the modulo then divides by zero.
                        integers.RemoveAt(index);
                        chars[pos] = symbol;
                    }
                }

                return new string(chars);
            }
        }
    }
}
