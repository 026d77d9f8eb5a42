/*
 * Builds a password from the base64 text of cryptographically random bytes. It then overwrites the
 * requested number of distinct positions with symbols drawn at random from CHARACTERS.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace WelbeRia.PowerSyncPro;
public static class PasswordGenerator
{
    public const string CHARACTERS = "!@#$%^&*()_-[{]};:<>|.?";

    public static string GenerateRandomPassword(int length, int numberOfNonAlphaCharacters)
    {
        using RandomNumberGenerator rng = RandomNumberGenerator.Create();
        // Each base64 character carries 6 bits, so a length of 12 needs (72 + 7) / 8 = 9 bytes,
        // which encode to exactly 12 characters.
        var byteBuffer = new byte[((length * 6) + 7) / 8];
        rng.GetBytes(byteBuffer);
        // Before substitution, the password contains only letters, digits, '+' and '/'.
        char[] array = Convert.ToBase64String(byteBuffer).Substring(0, length).ToCharArray();

        if (numberOfNonAlphaCharacters > 0)
        {
            // The first half of this buffer picks each symbol, and the second half picks the
            // position it goes into.
            byteBuffer = new byte[numberOfNonAlphaCharacters * 2];
            rng.GetBytes(byteBuffer);
            var list = Enumerable.Range(0, length).ToList();
            for (int j = 0; j < numberOfNonAlphaCharacters; j++)
            {
                char value = CHARACTERS[byteBuffer[j] % "!@#$%^&*()_-[{]};:<>|.?".Length];
                // Each chosen position is removed from the list, so no position is overwritten
                // twice; with length 8 and 2 symbols, the picks come from 8 positions, then 7.
                // Asking for more symbols than length empties the list, and the modulo then throws
                // DivideByZeroException.
                int num2 = byteBuffer[j + numberOfNonAlphaCharacters] % list.Count;
                int index = list[num2];
                list.RemoveAt(num2);
                array[index] = value;
            }
        }

        return new string(array);
    }
}
