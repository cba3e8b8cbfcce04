using System;
using System.Linq;

namespace inFlowInstaller.Custom
{
    /// <summary>
    ///     An extension class to simplify random character retrieval
    /// </summary>
    public static class RandomExtensions
    {
        /// <summary>
        ///     Take a random character from the original string.
        /// </summary>
        /// <param name="r">
        ///     <see cref="System.Random" />
        /// </param>
        /// <param name="original">Source string</param>
        /// <returns>Random character from the original string</returns>
        public static string RandomCharacter(this Random r, string original)
        {
            // An empty original makes Next return 0, and Substring(0, 1) then throws.
            return original.Substring(r.Next(original.Length), 1);
        }

        /// <summary>
        ///     Get a random element from a list of options.  <br />
        ///     NOTE: Each time an element is returned from this method, it's removed from the array.
        /// </summary>
        /// <typeparam name="T">Type of element to retrieve</typeparam>
        /// <param name="r">
        ///     <see cref="System.Random" />
        /// </param>
        /// <param name="array">Elements to pull from</param>
        /// <returns><typeparamref name="T" /></returns>
        public static T TakeRandomElement<T>(this Random r, ref T[] array)
        {
            if (array == null || array.Length == 0)
            {
                throw new ArgumentException();
            }

            // Next returns a value from 0 to Length-1, so position is always a valid index.
            var position = r.Next(array.Length);
            T element = array[position];
            // Removal is by index, so only this one element goes even if equal values repeat. The
            // caller's variable is replaced with a new, shorter array.
            array = array.Where((x, index) => index != position).ToArray();

            return element;
        }
    }
}
