/*
 * Extension methods on Random that pick one character from a string or draw one element out of an
 * array.
 */
using System;
using System.Linq;
using System.Windows;

namespace Renrenex.InFlow.InstallerUI {
	static class RandomExtensions
	{
		public static string RandomCharacter(this Random r, string original)
		{
			return original.Substring(r.Next(original.Length), 1);
		}

		public static T TakeRandomElement<T>(this Random r, ref T[] array)
		{
			if (array == null || array.Length == 0) {
				throw new ArgumentException();
			}
			int position = r.Next(array.Length);
			T result = array[position];
			// Filters by index, not value, so equal duplicates elsewhere in the array stay.
			array = array
				.Where((x, index) => index != position)
				.ToArray();
			return result;
		}
	}
}
