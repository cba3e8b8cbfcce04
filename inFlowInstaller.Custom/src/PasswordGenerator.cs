/*
 * Generates passwords of a requested length, using character sets that leave out I, O, i, o, 0 and
 * 1. Four distinct positions are drawn from 1 to 9, or fewer for short lengths, through
 * TakeRandomElement. The drawn positions receive one uppercase, one lowercase, one digit and one
 * special character, and every other position draws from the filler set. All draws go through a
 * CryptoRandom instance rather than a seeded Random.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace inFlowInstaller.Custom
{
    /// <summary>
    ///     Password generator class
    /// </summary>
    public static class PasswordGenerator
    {
        private static readonly Random random = new CryptoRandom();

        private const string alphaCaps = "ABCDEFGHJKLMNPQRSTUVWXYZ";
        private const string alphaLow = "abcdefghjklmnpqrstuvwxyz";
        private const string numerics = "23456789";
        private const string special = "@#";
        private const string filler = "abcdefghjklmnpqrstuvwxyz23456789";

        /// <summary>
        ///     Generate a string password with a variable length of characters.  <br />
        ///     Ensures at least one character of uppercase <see langword="alpha" />, lowercase
        ///     <see langword="alpha" />, numeric, and special character.
        /// </summary>
        /// <param name="length">Length of the string to generate</param>
        /// <returns>Generated string password</returns>
        public static string GenerateStrongPassword(int length)
        {
            var password = new StringBuilder();

            if (length < 5)
            {
                throw new Exception("Number of characters should be greater than 4.");
            }

            // Candidate positions start at 1, so index 0 is always a filler character, and
            // positions from 10 onward are filler too.
            var options = new[] {1, 2, 3, 4, 5, 6, 7, 8, 9};
            if (length < options.Length + 1)
            {
                // Keeps the values 1 to length-1, so every candidate is a valid index; for length
                // 5 this leaves {1,2,3,4}, exactly one slot per required class.
                options = options.Where((x, index) => index < length - 1).ToArray();
            }

            // Each call removes the value it returns, so the four positions are distinct and no
            // branch below can hide another.
            var alphaCapsOccurance = random.TakeRandomElement(ref options);
            var alphaLowOccurance = random.TakeRandomElement(ref options);
            var numericsOccurance = random.TakeRandomElement(ref options);
            var specialOccurance = random.TakeRandomElement(ref options);

            for (var i = 0; i < length; i++)
            {
                if (i == alphaCapsOccurance)
                {
                    password.Append(random.RandomCharacter(alphaCaps));
                }
                else if (i == alphaLowOccurance)
                {
                    password.Append(random.RandomCharacter(alphaLow));
                }
                else if (i == numericsOccurance)
                {
                    password.Append(random.RandomCharacter(numerics));
                }
                else if (i == specialOccurance)
                {
                    password.Append(random.RandomCharacter(special));
                }
                else
                {
                    password.Append(random.RandomCharacter(filler));
                }
            }

            return password.ToString();
        }

        /// <summary>
        ///     A <see cref="System.Random" /> backed by a cryptographic random number generator.
        /// </summary>
        private sealed class CryptoRandom : Random
        {
            private readonly RandomNumberGenerator generator = new RNGCryptoServiceProvider();

            public override int Next(int maxValue)
            {
                if (maxValue < 0)
                {
                    throw new ArgumentOutOfRangeException("maxValue");
                }

                // Returns 0 for 0 or 1, which also keeps the modulo below from dividing by zero.
                if (maxValue <= 1)
                {
                    return 0;
                }

                var range = (uint) maxValue;
                // Rejection sampling avoids modulo bias; for maxValue 24, limit is 4294967280, a
                // multiple of 24, so each residue is equally likely.
                var limit = uint.MaxValue - (uint.MaxValue % range);
                var buffer = new byte[4];
                uint value;
                do
                {
                    generator.GetBytes(buffer);
                    value = BitConverter.ToUInt32(buffer, 0);
                } while (value >= limit);

                return (int) (value % range);
            }

            protected override double Sample()
            {
                var buffer = new byte[8];
                generator.GetBytes(buffer);
                // Keeps the top 53 bits, the precision of a double; scaling by 2^-53 yields a
                // value in [0, 1).
                var value = BitConverter.ToUInt64(buffer, 0) >> 11;
                return value * (1.0 / (1UL << 53));
            }
        }
    }
}
