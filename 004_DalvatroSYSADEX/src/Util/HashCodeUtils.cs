using System;

namespace Dalvatro.SYSADEX.Util
{
    /// <summary>
    /// A collection of utility methods that makes it easy to implement equality comparison.
    /// </summary>
    public class HashCodeUtils
    {
        /// <summary>
        /// An initial value for a Hash function.
        /// </summary>
        public const int SEED = 23;

        private const int ODD_PRIME_NUMBER = 37;

        /// <summary>
        /// Calculates a combined hashcode deriving from each argument provided in the 
        /// arguments array.
        /// </summary>
        /// <param name="aoParams">An array of objects to return a hash code for.</param>
        /// <returns>A hashcode calculated from the combined arguments.</returns>
        public static int Hash(object[] aoParams) {
          // Order matters: each element is folded into the running value. E.g. {1, 2} gives 37 *
          // 23 + 1 = 852, then 37 * 852 + 2 = 31526. A null element counts as 0.
          int lValue = SEED;
          for (int i = 0; i < aoParams.Length; i++) lValue = Hash(lValue, aoParams[i]);
          return lValue;
        }

        /// <summary>
        /// Initializes a hash value based on a <see cref="bool"/> value.
        /// </summary>
        /// <param name="abValue">a <see cref="bool"/> value to scramble into a hash code.</param>
        /// <returns>hash code shuffeled from value.</returns>
        public static int Hash(bool abValue)
        {
          return FirstTerm (HashCodeUtils.SEED) + (abValue ? 1 : 0);
        }

        /// <summary>
        /// Combines a hashcode with a <see cref="bool"/> value to derive a new hash code.
        /// </summary>
        /// <param name="aiSeed">a seed hash code value.</param>
        /// <param name="abValue">a <see cref="bool"/> value to scramble into a hash code.</param>
        /// <returns>hash code composed from seed and value.</returns>
        public static int Hash(int aiSeed, bool abValue)
        {
          return FirstTerm (aiSeed) + (abValue ? 1 : 0);
        }

        /// <summary>
        /// Initializes a hash value based on a <see cref="char"/> value.
        /// </summary>
        /// <param name="acValue">a <see cref="char"/> value to scramble into a hash code.</param>
        /// <returns>hash code shuffeled from value.</returns>
        public static int Hash(char acValue)
        {
          // Adds the UTF-16 code unit, e.g. 'A' adds 65.
          return FirstTerm(HashCodeUtils.SEED) + (int)acValue;
        }

        /// <summary>
        /// Combines a hashcode with a <see cref="char"/> value to derive a new hash code.
        /// </summary>
        /// <param name="aiSeed">a seed hash code value.</param>
        /// <param name="acValue">a <see cref="char"/> value to scramble into a hash code.</param>
        /// <returns>hash code composed from seed and value.</returns>
        public static int Hash(int aiSeed, char acValue)
        {
          return FirstTerm(aiSeed) + (int)acValue;
        }

        /// <summary>
        /// Initializes a hash value based on an <see cref="int"/> value.
        /// </summary>
        /// <param name="aiValue">an <see cref="int"/> value to scramble into a hash code.</param>
        /// <returns>hash code shuffeled from value.</returns>
        public static int Hash(int aiValue) {
            return FirstTerm(HashCodeUtils.SEED) + aiValue;
        }

        /// <summary>
        /// Combines a hashcode with an <see cref="int"/> value to derive a new hash code.
        /// </summary>
        /// <param name="aiSeed">a seed hash code value.</param>
        /// <param name="aiValue">an <see cref="int"/> value to scramble into a hash code.</param>
        /// <returns>hash code composed from seed and value.</returns>
        public static int Hash(int aiSeed, int aiValue) {
            return FirstTerm(aiSeed) + aiValue;
        }

        /// <summary>
        /// Initializes a hash value based on an <see cref="long"/> value.
        /// </summary>
        /// <param name="alValue">an <see cref="long"/> value to scramble into a hash code.</param>
        /// <returns>hash code shuffeled from value.</returns>
        public static int Hash(long alValue) {
            // XOR folds the high 32 bits into the low ones before the cast keeps only the low 32
            // bits. E.g. 2^32 + 5 becomes 4.
            return FirstTerm(HashCodeUtils.SEED) + (int)(alValue ^ (alValue >> 32));
        }

        /// <summary>
        /// Combines a hashcode with an <see cref="long"/> value to derive a new hash code.
        /// </summary>
        /// <param name="aiSeed">a seed hash code value.</param>
        /// <param name="alValue">an <see cref="long"/> value to scramble into a hash code.</param>
        /// <returns>hash code composed from seed and value.</returns>
        public static int Hash(int aiSeed, long alValue) {
            return FirstTerm(aiSeed) + (int)(alValue ^ (alValue >> 32));
        }

        /// <summary>
        /// Initializes a hash value based on a <see cref="float"/> value.
        /// </summary>
        /// <param name="afValue">a <see cref="float"/> value to scramble into a hash code.</param>
        /// <returns>hash code shuffeled from value.</returns>
        public static int Hash(float afValue) {
            // Math.Round rounds to the nearest whole number, halves to even, so 1.6 and 2.4 both
            // hash like the long 2; NaN, the infinities and values past the long range hash like
            // whatever long the unchecked cast gives them.
            return Hash(HashCodeUtils.SEED, (long)Math.Round(afValue));
        }

        /// <summary>
        /// Combines a hashcode with a <see cref="float"/> value to derive a new hash code.
        /// </summary>
        /// <param name="aiSeed">a seed hash code value.</param>
        /// <param name="afValue">a <see cref="float"/> value to scramble into a hash code.</param>
        /// <returns>hash code composed from seed and value.</returns>
        public static int Hash(int aiSeed, float afValue) {
            return Hash(aiSeed, (long)Math.Round(afValue));
        }

        /// <summary>
        /// Initializes a hash value based on a <see cref="double"/> value.
        /// </summary>
        /// <param name="adValue">a <see cref="double"/> value to scramble into a hash code.</param>
        /// <returns>hash code shuffeled from value.</returns>
        public static int Hash(double adValue) {
            return Hash(HashCodeUtils.SEED, (long)Math.Round(adValue));
        }

        /// <summary>
        /// Combines a hashcode with a <see cref="double"/> value to derive a new hash code.
        /// </summary>
        /// <param name="aiSeed">a seed hash code value.</param>
        /// <param name="adValue">a <see cref="double"/> value to scramble into a hash code.</param>
        /// <returns>hash code composed from seed and value.</returns>
        public static int Hash(int aiSeed, double adValue) {
            return Hash(aiSeed, (long)Math.Round(adValue));
        }


        /// <summary>
        /// Initializes a hash value based on an object.
        /// If the object is an array, it will be treated accordingly.
        /// </summary>
        /// <param name="aoObject">an <see cref="object"/> to scramble into a hash code.</param>
        /// <returns>hash code shuffeled from value.</returns>
        public static int Hash(object aoObject) {
            // Same as Hash(23, aoObject). For a non-array this is 37 * 23 plus its GetHashCode().
            return Hash(HashCodeUtils.SEED, aoObject);
        }


        /// <summary>
        /// Initializes a hash value based on an collection.
        /// </summary>
        /// <param name="aoCollection">a collection whose items are scrambled into a hash code.</param>
        /// <returns>hash code composed from the collection items.</returns>
        public static int Hash(System.Collections.ICollection aoCollection) {
            object[] lArray = new object[aoCollection.Count];
            aoCollection.CopyTo(lArray, 0);
            // Copying to object[] sends the items through the array branch, so this equals
            // Hash(object[]) over the same items in enumeration order.
            return Hash(HashCodeUtils.SEED, (object)lArray);
        }


        /// <summary>
        /// Combines a hashcode with an object to derive a new hash code.
        /// If the object is an array, it will be treated accordingly.
        /// </summary>
        /// <param name="aiSeed">a seed hash code value.</param>
        /// <param name="aoObject">an <see cref="object"/> to scramble into a hash code.</param>
        /// <returns>hash code composed from seed and value.</returns>
        public static int Hash(int aiSeed, object aoObject) {
            int lValue = aiSeed;

            // Null is hashed as the int 0, so a null and a value whose hash code is 0 give the
            // same result.
            if (aoObject == null) {
                lValue = Hash(lValue, 0);
            }
            else if (!IsArray(aoObject)) {
                lValue = Hash(lValue, aoObject.GetHashCode());
            }
            else{
                // Elements of nested arrays are folded into the same running value, so {1, {2}}
                // hashes like {1, 2}, and an empty inner array adds nothing.
                Array items = (Array) aoObject;
                for (int i = 0; i < items.Length; i++) {
                    object item = items.GetValue(i); 
                    // recursively call the Hash method to handle nested arrays
                    lValue = Hash(lValue, item);
                }
            }

            return lValue;
        }

        /// <summary>
        /// Every combine step is 37 * seed + value, and int arithmetic wraps on overflow in the
        /// default unchecked context. E.g. Hash(5) = 37 * 23 + 5 = 856, and Hash(true) = 852.
        /// </summary>
        private static int FirstTerm(int aiSeed)
        {
          return HashCodeUtils.ODD_PRIME_NUMBER * aiSeed;
        }

        private static bool IsArray(object aoObject)
        {
          return aoObject.GetType().IsArray;
        }
    }
}
