/*
 * Adds an extension that copies a run of elements between arrays through Array.Copy, source start
 * before destination start; a range past either end throws.
 */
using System;

namespace Cyreza.CyrezaLib.NativeTypeExtensions.GenericArray
{
    public static class GenericArrayExtensions
    {
        /// <summary>
        /// Copies count elements from source[sourceIndex] into destination[destinationIndex].
        /// </summary>
        public static void CopySubsetTo<T>(this T[] source, T[] destination, int sourceIndex, int destinationIndex, int count)
        {
            Array.Copy(source, sourceIndex, destination, destinationIndex, count);
        }
    }
}
