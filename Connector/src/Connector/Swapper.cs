using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace Connector
{
    internal static class Swapper
    {
        /// <summary>
        /// These offsets map 'a'..'z' to 10..35 and 'A'..'Z' to 36..61, so every pin character
        /// becomes exactly two decimal digits.
        /// </summary>
        const int SmallAIndex = 10;
        const int CapitalAIndex = 36;

        /// <summary>
        /// Each row is a chain of array positions that begins and ends at slot 0. A single decimal
        /// digit selects the row, which is why there are ten rows. Positions run from 1 to 86,
        /// matching an 86-character block stored from index 1.
        /// </summary>
        private static readonly int[][] Sequences =
            new int[][]{new int[] { 0, 1, 10, 19, 28, 37, 46, 55, 64, 73, 82, 83, 74, 65, 56, 47, 38, 29, 20, 11, 2, 0 },
                        new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 18, 27, 36, 45, 54, 63, 72, 81, 80, 79, 78, 77, 86, 85, 84, 83, 82, 73, 64, 55, 46, 37, 28, 19, 10, 0 },
                        new int[] { 0, 11, 20, 29, 38, 47, 56, 65, 74, 75, 76, 67, 68, 69, 70, 71, 62, 63, 44, 35, 26, 17, 16, 15, 14, 13, 12, 0 },
                        new int[] { 0, 21, 22, 23, 24, 25, 34, 43, 52, 61, 60, 59, 68, 67, 66, 57, 48, 39, 30, 0 },
                        new int[] { 0, 28, 29, 30, 31, 32, 33, 34, 35, 36, 45, 44, 43, 42, 41, 40, 39, 38, 37, 46, 47, 48, 49, 50, 51, 52, 53, 54, 63, 62, 61, 60, 59, 58, 57, 56, 55, 0 },
                        new int[] { 0, 21, 22, 23, 24, 25, 26, 27, 36, 35, 34, 33, 32, 31, 30, 0 },
                        new int[] { 0, 3, 12, 21, 30, 39, 48, 57, 66, 75, 84, 85, 76, 67, 58, 49, 40, 31, 22, 13, 4, 5, 14, 23, 32, 41, 50, 59, 68, 77, 86, 78, 69, 60, 51, 42, 33, 24, 15, 6, 0 },
                        new int[] { 0, 30, 69, 31, 8, 32, 36, 33, 82, 34, 80, 43, 11, 42, 16, 41, 1, 40, 83, 39, 10, 48, 27, 49, 20, 0 },
                        new int[] { 0, 82, 16, 83, 13, 84, 42, 85, 20, 86, 30, 77, 44, 76, 45, 72, 74, 26, 73, 60, 0 },
                        new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 18, 27, 36, 45, 54, 63, 72, 81, 80, 79, 78, 77, 86, 85, 84, 83, 82, 73, 64, 55, 46, 37, 28, 19, 10, 0 } };

        /// <summary>
        /// Rearranges the characters of a string by applying, for each pin or key value, a fixed
        /// chain of position moves from Sequences. The text is copied into a char array one longer
        /// than itself; slot 0 is scratch, and every chain begins and ends there. With reverse set,
        /// the values are taken last to first and each chain is walked backward. This overload
        /// decodes an alphanumeric pin into two-digit groups and works on at most the last 86
        /// characters; the byte-list overload splits the text into 86-character blocks and handles
        /// each block separately.
        /// </summary>
        public static string SwapItems(string arraySequence, string pinCode, bool reverse)
        {
            var array = PrepareArray(arraySequence);
            pinCode = DecodePin(pinCode);

            int start, increment, end;
            InitializeLoop(reverse, pinCode.Length, out start, out increment, out end);

            // In reverse, the decoded digits are taken last to first, and each chain also runs
            // backward.
            for (int i = start; reverse ? i >= 0 : i < end; i += increment)
            {
                // Every decoded character is a digit, so subtracting '0' gives a row index 0–9;
                // for example, pin "b" decodes to "11" and row 1 is applied twice.
                var iPin = pinCode[i] - '0';
                ApplySequence(array, iPin, reverse);
            }

            return CombineResult(array);
        }

        private static IList<string> SplitByLength(string arraySequence)
        {
            var result = new List<string>();

            // Example: 200 characters give blocks of 86, 86 and 28; empty input gives one empty
            // block. No block exceeds 86, so PrepareArray never trims one.
            while (arraySequence.Length > 86)
            {
                result.Add(arraySequence.Substring(0, 86));
                arraySequence = arraySequence.Remove(0, 86);
            }
            result.Add(arraySequence);

            return result;
        }

        public static string SwapItems(string arraySequence, List<byte> keyWithoutLetters, bool reverse)
        {
            int start, increment, end;

            var list = SplitByLength(arraySequence);

           
            var resultString = new StringBuilder();

            for (int k = 0, l = list.Count; k < l; k++)
            { 
                arraySequence = list[k];

                var array = PrepareArray(arraySequence);
                
                // Every block is run through the whole key from its own start.
                InitializeLoop(reverse, keyWithoutLetters.Count, out start, out increment, out end);

                for (int i = start; reverse ? i >= 0 : i < end; i += increment)
                {
                    // Each key byte indexes Sequences directly, so the values must be 0–9; a
                    // larger value throws IndexOutOfRangeException.
                    ApplySequence(array, keyWithoutLetters[i], reverse);
                }

                // Appending from index 1 leaves out the scratch slot 0.
                resultString.Append(array, 1, array.Length-1);
            }

            return resultString.ToString();
        }

        /// <summary>
        /// Example: "5a" becomes "05" + "10" = "0510". Any character that is not a digit or an
        /// ASCII letter throws ArgumentException.
        /// </summary>
        public static string DecodePin(string pinCode)
        {
            var newPinCode = new StringBuilder();
            for (int i = 0, count = pinCode.Length; i < count; i++)
            {
                var c = pinCode[i];
                if (Char.IsDigit(c))
                {
                    newPinCode.Append('0');
                    newPinCode.Append(c);
                }
                else if ('a' <= c && 'z' >= c)
                {
                    // Example: 'z' gives 25 + 10 = 35; the range 10..61 always prints as two
                    // digits.
                    newPinCode.Append((c - 'a' + SmallAIndex).ToString());
                }
                else if ('A' <= c && 'Z' >= c)
                {
                    newPinCode.Append((c - 'A' + CapitalAIndex).ToString());
                }
                else
                {
                    throw new ArgumentException("Bad character: " + c);
                }
            }
            return newPinCode.ToString();
        }

        private static bool IsDigitsOnly(string pin)
        {
            bool isDigitsOnly = true;
            for (int i = 0, pinLength = pin.Length; i < pinLength; i++)
            {
                if (!Char.IsDigit(pin[i]))
                {
                    isDigitsOnly = false;
                    break;
                }
            }
            return isDigitsOnly;
        }

        private static void InitializeLoop(bool reverse, int length, out int start, out int increment, out int end)
        {
            if (reverse)
            {
                // In reverse the callers ignore end and test against 0 instead: SwapItems
                // continues while i >= 0, and SwapArray continues while j > 0.
                start = length - 1;
                increment = -1;
                end = 0;
            }
            else
            {
                start = 0;
                increment = 1;
                end = length;
            }
        }

        private static void ApplySequence(char[] array, int iPin, bool reverse)
        {
            var swapRoutine = Sequences[iPin];
            SwapArray(array, swapRoutine, reverse);
        }

        private static void SwapArray(char[] array, int[] swapRoutine, bool reverse)
        {
            int start, increment, end;
            var arrayLength = array.Length;

            InitializeLoop(reverse, swapRoutine.Length, out start, out increment, out end);

            // Going forward, each step copies the value at z into x along the chain, so slot 0
            // first saves the value at the first position, each position takes its successor's
            // value, and the last position receives the saved one. Example chain {0, 3, 5, 0}:
            // array[0]=array[3], array[3]=array[5], array[5]=array[0], which swaps positions 3 and
            // 5. Going backward, the chain runs from its end the other way round.
            for (int j = start; reverse ? j > 0 : j < end - 1; j += increment)
            {
                var x = swapRoutine[j];
                var z = swapRoutine[j + increment];

                // Links that touch a position beyond the array are skipped, so shorter texts take
                // part only in the links inside their length.
                if (x < arrayLength && z < arrayLength)
                {
                    array[x] = array[z];
                }
            }
        }

        private static char[] PrepareArray(string arraySequence)
        {
            if (arraySequence.Length > 86)
            {
                // Example: a 100-character string keeps characters 14..99.
                arraySequence = arraySequence.Substring(arraySequence.Length - 86, 86);
            }

            // The extra element leaves slot 0 as scratch, so text index i sits at array index i +
            // 1, matching chain positions that start at 1.
            var array = new char[arraySequence.Length + 1];
            for (int i = 0, count = arraySequence.Length; i < count; i++)
            {
                array[i + 1] = arraySequence[i];
            }

            return array;
        }

        private static string CombineResult(char[] array)
        {
            // Starting at index 1 drops the scratch slot from the result.
            return new string(array, 1, array.Length - 1);
        }
    }
}
