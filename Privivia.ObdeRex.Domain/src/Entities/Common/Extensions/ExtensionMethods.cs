/*
 * Extension and static helpers shared across the domain: statistics and slicing for arrays and
 * sequences, list edits that treat List<T> and other IList<T> types differently, string reshaping,
 * range generators, and numeric truncation that routes float and double values through decimal so
 * digits are cut in base ten. The methods are independent of each other, with two exceptions.
 * GetAndRemove and HasAny both lock on the list instance itself, so they exclude only each other
 * and other code locking that same list. The two Range overloads share one private iterator. No
 * state is kept between calls.
 */
using System.ComponentModel;
using System.Globalization;

namespace Privivia.ObdeRex.Domain.Entities.Common.Extensions
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Population standard deviation: the summed squared deviations are divided by count, not
        /// count - 1. Null or one-item input gives 0. Example {2,4,4,4,5,5,7,9}: mean 5, squares
        /// sum to 32, 32 / 8 = 4, result 2. The sequence is enumerated three times (Count, Average,
        /// Sum).
        /// </summary>
        public static double StdDev(this IEnumerable<double> values)
        {
            double ret = 0;
            if (values != null)
            {
                var count = values.Count();
                if (count <= 1) return ret;
                var avg = values.Average();
                ret = Math.Sqrt(values.Sum(d => (d - avg) * (d - avg)) / (count));
            }

            return ret;
        }
    
        /// <summary>
        /// Shallow copy of length items starting at index, so reference-type elements stay shared
        /// with data. Array.Copy throws if index + length runs past the end.
        /// </summary>
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            var result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }

        /// <summary>
        /// Copies the slice, then round-trips it through a new Ceras serializer so the elements no
        /// longer share references with data. T must be a type Ceras can serialize.
        /// </summary>
        public static T[] SubArrayDeepClone<T>(this T[] data, int index, int length)
        {
            var result = new T[length];
            Array.Copy(data, index, result, 0, length);

            var deep = new Ceras.CerasSerializer();
            byte[] buffer = deep.Serialize(result);
            return deep.Deserialize<T[]>(buffer);
        }

        /// <summary>
        /// Cuts s into consecutive pieces of partLength with a shorter last piece: "abcdefg" with 3
        /// gives "abc", "def", "g", and an empty string gives nothing. Because this is an iterator,
        /// the argument checks run only when enumeration starts.
        /// </summary>
        public static IEnumerable<string> SplitInParts(this string s, int partLength)
        {
            if (s == null)
                throw new ArgumentNullException(nameof(s));
            if (partLength <= 0)
                throw new ArgumentException($"Part length {partLength} has to be positive.");

            for (var i = 0; i < s.Length; i += partLength)
                yield return s.Substring(i, Math.Min(partLength, s.Length - i));
        }

        /// <summary>
        /// Builds a new List from each item's own Clone() result cast to T, so how deep the copy
        /// goes depends on each item's Clone.
        /// </summary>
        public static IList<T> Clone<T>(this IList<T> listToClone) where T : ICloneable =>
            listToClone.Select(item => (T)item.Clone()).ToList();

        /// <summary>
        /// Get the item at the given index in the list and remove it from the list
        /// </summary>
        /// <param name="index"> The index of the item we want in the list </param>
        public static T GetAndRemove<T>(this IList<T> list, int index)
        {
            // The lock is on the list object, so the read and the removal happen as one step only
            // relative to other code that locks this same list, such as HasAny. An out-of-range
            // index throws before anything is removed.
            lock (list)
            {
                var item = list[index];
                list.RemoveAt(index);
                return item;
            }
        }

        /// <summary>
        /// Thin wrapper so Array.ConvertAll can be called as an extension; a null array or
        /// converter throws ArgumentNullException.
        /// </summary>
        public static TResult[] ConvertAll<T, TResult>(this T[] items, Converter<T, TResult> transformation)
        {
            return Array.ConvertAll(items, transformation);
        }

        /// <summary>
        /// Check if the list has any elements, this is thread safe
        /// </summary>
        public static bool HasAny<T>(this IList<T> list)
        {
            // Locks the same list object as GetAndRemove, so this check does not interleave with a
            // removal made there.
            lock (list)
            {
                return list.Any();
            }
        }

        public static bool IsDefault<T>(this T value) where T : struct
        {
            // True when value equals its type's default, for example 0 for int or Guid.Empty for
            // Guid.
            return value.Equals(default(T));
        }

        /// <summary>
        /// Reset and start timer
        /// </summary>
        public static void Reset(this global::System.Timers.Timer timer)
        {
            // Stopping and then starting restarts the interval count, so the next Elapsed comes a
            // full Interval after this call; the timer is left running even if it was stopped
            // before.
            timer.Stop();
            timer.Start();
        }

        /// <summary>
        /// Removes every element found in itemsToRemove, including repeated copies in the list. A
        /// real List&lt;T&gt; uses its own RemoveAll; any other IList&lt;T&gt; takes the index loop
        /// below.
        /// </summary>
        public static void RemoveAll<T>(this IList<T> iList, IEnumerable<T> itemsToRemove)
        {
            // The HashSet gives quick membership tests using T's default equality, and
            // repeated entries in itemsToRemove collapse to one.
            var removable = new HashSet<T>(itemsToRemove);
            if (iList is List<T> list)
                list.RemoveAll(removable.Contains);
            else
            {
                // i advances only when nothing was removed, because RemoveAt shifts the next
                // item into slot i and that item must be checked too. Example [a,b,b,c]
                // removing b: at i=1 b is removed, the second b moves to 1 and is removed too,
                // then c is kept.
                for (var i = 0; i < iList.Count;)
                {
                    if (removable.Contains(iList[i]))
                        iList.RemoveAt(i);
                    else i++;
                }
            }
        }

        public static void AddRange<T>(this IList<T> list, IEnumerable<T> itemsToAdd)
        {
            if (list != null && itemsToAdd == null)
                throw new ArgumentNullException(nameof(itemsToAdd));

            // A List<T> gets its own AddRange; any other IList<T> receives the items one Add
            // at a time, in order.
            switch (list)
            {
                case null:
                    throw new ArgumentNullException(nameof(list));
                case List<T> rList:
                    rList.AddRange(itemsToAdd);
                    break;
                default:
                {
                    foreach (var item in itemsToAdd)
                    {
                        list.Add(item);
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Null values are skipped without error, so for value types every value is added; a null
        /// list throws ArgumentNullException.
        /// </summary>
        public static void AddSafely<T>(this IList<T> list, T value)
        {
            if (list == null)
                throw new ArgumentNullException(nameof(list));
            if (value == null) return;
            list.Add(value);
        }

        /// <summary>
        /// Returns a MemoryStream holding str written with StreamWriter's default UTF-8 encoding,
        /// rewound to position 0 so a reader starts at the first byte. The caller owns the stream.
        /// </summary>
        public static Stream ToStream(this string str)
        {
            var mem = new MemoryStream();
            // The writer is left undisposed, because disposing it would also close mem.
            var writer = new StreamWriter(mem);
            writer.Write(str);
            writer.Flush();
            mem.Position = 0;
            return mem;
        }
    
        /// <summary>
        /// Moves the file to newName inside its current directory and points fileInfo at the new
        /// path. It returns false only for a null fileInfo or one with no directory; otherwise
        /// MoveTo's exceptions, such as IOException when the target exists, reach the caller.
        /// </summary>
        public static bool Rename(this FileInfo fileInfo, string newName)
        {
            if (fileInfo == null || fileInfo.DirectoryName == null) return false;
            var newFilePath = Path.Combine(fileInfo.DirectoryName, newName);

            fileInfo.MoveTo(newFilePath);
            return true;
        }

        /// <summary>
        /// Replaces only the last match: "a.b.c" with "." and "-" gives "a.b-c". When find is
        /// absent, source is returned unchanged. LastIndexOf(string) compares using the current
        /// culture.
        /// </summary>
        public static string ReplaceLastOccurrence(this string source, string find, string replace)
        {
            var place = source.LastIndexOf(find);
            if (place == -1)
                return source;

            return source.Remove(place, find.Length).Insert(place, replace);
        }

        public static bool IsBitSet<T>(this T t, int pos) where T : struct, IConvertible
        {
            // The value is converted to Int64 and bit pos is tested: 5 (binary 101) gives true for
            // pos 0 and 2 and false for pos 1.
            return (t.ToInt64(CultureInfo.CurrentCulture) & (1L << pos)) != 0;
        }

        public static string ToStringOrNull<T>(this T? nullable) where T : struct
        {
            // Null gives null here, while ToStringOrEmpty below gives an empty string.
            return nullable == null ? null : nullable.ToString();
        }

        public static string ToStringOrEmpty<T>(this T? nullable) where T : struct
        {
            return nullable == null ? string.Empty : nullable.ToString();
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsEmpty(this string value)
        {
            // Unlike IsNullOrEmpty, a null value throws NullReferenceException, because Equals is
            // called on it.
            return value.Equals(string.Empty);
        }

        /// <summary>
        /// Behaves like Python's range, with stop excluded: (0,10,3) gives 0,3,6,9 and (5,0,-2)
        /// gives 5,3,1. If step points away from stop, or start equals stop, nothing is yielded. As
        /// an iterator, it runs the zero-step check only when enumeration starts.
        /// </summary>
        public static IEnumerable<int> RangePython(int start, int stop, int step = 1)
        {
            if (step == 0)
                throw new ArgumentException("Parameter step cannot equal zero.");

            if (start < stop && step > 0)
            {
                for (int i = start; i < stop; i += step)
                    yield return i;
            }
            else if (start > stop && step < 0)
            {
                for (var i = start; i > stop; i += step)
                    yield return i;
            }
        }

        public static IEnumerable<int> RangePython(int stop)
        {
            return RangePython(0, stop);
        }

        public static IEnumerable<int> Range(int start, int stop, int step = 1)
        {
            // Unlike RangePython, this method throws for a zero step at call time, because the
            // yield loop lives in RangeIterator.
            if (step == 0)
                throw new ArgumentException(nameof(step));

            return RangeIterator(start, stop, step);
        }

        /// <summary>
        /// The do-while yields start before any test, so at least one value always comes out. With
        /// step &gt; 0 it stops once current reaches stop: (0,3,1) gives 0,1,2 and (5,5,1) gives 5.
        /// With step &lt; 0 it breaks once current falls to stop or below: (3,0,-1) gives 3,2,1,
        /// while (0,3,-1) gives only 0.
        /// </summary>
        private static IEnumerable<int> RangeIterator(int start, int stop, int step)
        {
            var current = start;
            do
            {
                yield return current;
                current += step;

                if (step < 0 && current <= stop)
                    break;
            } while (step <= 0 || stop > current);
        }

        public static IEnumerable<int> Range(int stop)
        {
            return RangeIterator(0, stop, 1);
        }

        /// <summary>
        /// Splits values into groups of groupSize. When there are no more than groupSize items, a
        /// single group holds them all (empty input gives one empty group) and maxCount is not
        /// applied. Otherwise maxCount caps the start index, not the number of groups: 10 items,
        /// groupSize 3, maxCount 5 give groups starting at 0 and 3, then stop at index 6.
        /// </summary>
        public static List<List<T>> SplitList<T>(IEnumerable<T> values, int groupSize, int? maxCount = null)
        {
            var list = new List<List<T>>();
            if (values.Count() <= groupSize)
                list.Add(values.ToList());
            else
            {
                var items = values.ToList();
                var index = 0;
                var count = items.Count;
                int tempCount;
                while (index < count && (maxCount == null || (maxCount != null && index < maxCount)))
                {
                    // The last group takes only what remains: 10 items with groupSize 4 give
                    // groups of 4, 4 and 2.
                    tempCount = index + groupSize > count ? count - index : groupSize;
                    list.Add(items.GetRange(index, tempCount));
                    index += tempCount;
                }
            }

            return list;
        }

        /// <summary>
        /// Cuts toward zero, without rounding, to precision decimal places: 3.14159 at 2 gives
        /// 3.14, and -1.239 gives -1.23.
        /// </summary>
        public static decimal TruncateDecimal(this decimal value, int precision)
        {
            var step = (decimal)Math.Pow(10, precision);
            return Math.Truncate(step * value) / step;
        }

        public static float TruncateFloat(this float value, int precision = 0)
        {
            // NaN and infinities return 0. The value then goes through decimal so the cut happens
            // on decimal digits; floats beyond decimal's range make that cast throw
            // OverflowException.
            if (float.IsNaN(value) || float.IsInfinity(value))
                return 0;

            decimal valueD = (decimal)value;
            var step = (decimal)Math.Pow(10, precision);
            return (float)(float)(Math.Truncate(step * valueD) / step);
        }

        public static double TruncateFloatDoubleOut(this float value, int precision)
        {
            if (float.IsNaN(value) || float.IsInfinity(value))
                return 0;

            decimal valueD = (decimal)value;
            var step = (decimal)Math.Pow(10, precision);
            return (double)(double)(Math.Truncate(step * valueD) / step);
        }

        public static double RoundFloatDoubleOut(this float value, int precision)
        {
            // Same path as TruncateFloatDoubleOut, but it rounds. Math.Round on decimal rounds
            // halves to even, so 0.125f at precision 2 gives 0.12, not 0.13.
            if (float.IsNaN(value) || float.IsInfinity(value))
                return 0;

            decimal valueD = (decimal)value;
            var step = (decimal)Math.Pow(10, precision);
            return (double)(double)(Math.Round(step * valueD) / step);
        }

        public static double TruncateDouble(this double value, int precision = 0)
        {
            // Same decimal route as TruncateFloat: NaN and infinities map to 0, and values outside
            // decimal's range throw on the cast.
            if (double.IsNaN(value) || double.IsInfinity(value))
                return 0;

            decimal valueD = (decimal)value;
            var step = (decimal)Math.Pow(10, precision);
            return (double)(double)(Math.Truncate(step * valueD) / step);
        }

        public static double? TruncateDouble(this double? value, int precision)
        {
            // Null passes through as null; any other value goes to the non-nullable overload.
            return value?.TruncateDouble(precision);
        }

        public static bool TryAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary == null)
                throw new ArgumentNullException(nameof(dictionary));

            // When the key is already present, the existing value is kept and false is returned.
            if (dictionary.ContainsKey(key))
                return false;

            dictionary.Add(key, value);
            return true;
        }

        /// <summary>
        /// Smallest gap between any two values, found by sorting and comparing neighbours. {10, 3,
        /// 7} sorts to 3, 7, 10 with gaps 4 and 3, giving 3. Duplicate values give 0, and fewer
        /// than two values also give 0.
        /// </summary>
        public static int FindMinDiff(this IEnumerable<int> source)
        {
            if (source == null || source.Count() < 2)
                return 0;

            var arr = source.OrderBy(t => t).ToArray();
            int n = arr.Length;
            int diff = int.MaxValue;

            for (int i = 0; i < n - 1; i++)
            {
                if (arr[i + 1] - arr[i] < diff)
                {
                    diff = arr[i + 1] - arr[i];
                }
            }

            return diff;
        }

        public static float ToSingle(this double value)
        {
            // NaN and infinities become 0. Finite doubles beyond float range become float infinity
            // through Convert.ToSingle.
            if (double.IsNaN(value) || double.IsInfinity(value))
                return 0;
            return Convert.ToSingle(value);
        }

        public static void DisposeSequence<T>(this IEnumerable<T> source)
        {
            // Only items that implement IDisposable are disposed, in enumeration order; all other
            // items are skipped.
            foreach (IDisposable item in source.OfType<IDisposable>())
                item.Dispose();
        }

        public static T As<T>(this object source)
        {
            // Plain cast: a mismatched type throws InvalidCastException.
            return (T)source;
        }

        public static string ToTitleCase(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            // Empty entries are dropped, so runs of spaces collapse to one: "hELLO   wORLD"
            // becomes "Hello World". Null or empty input is returned as given.
            string[] words = input.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return string.Join(" ", words.Select(w =>
                char.ToUpper(w[0]) + (w.Length > 1 ? w.Substring(1).ToLower() : "")));
        }

        /// <summary>
        /// Only the first character changes and the rest keep their case; null gives an empty
        /// string, not null.
        /// </summary>
        public static string FirstLetterToUpperCase(this string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }

            var chars = s.ToCharArray();
            chars[0] = char.ToUpper(chars[0]);
            return new string(chars);
        }

        public static T ToEnum<T>(this string value, T defaultValue) where T : struct
        {
            if (string.IsNullOrEmpty(value))
                return defaultValue;

            // The parse ignores case, and unknown text falls back to defaultValue. Enum.TryParse
            // also accepts numeric text.
            return Enum.TryParse(value, true, out T result) ? result : defaultValue;
        }

        /// <summary>
        /// Splits a collection into chunks of a specified size.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the collection.</typeparam>
        /// <param name="source">The collection to be split into chunks.</param>
        /// <param name="chunkSize">The size of each chunk.</param>
        /// <returns>A list of chunks, where each chunk is a list of elements.</returns>
        public static List<List<T>> SplitIntoChunks<T>(this List<T> source, int chunkSize)
        {
            var result = new List<List<T>>();

            // Each chunk starts at a multiple of chunkSize: 5 items with chunkSize 2 give chunks
            // of 2, 2 and 1.
            for (int i = 0; i < source.Count; i += chunkSize)
            {
                var chunk = source.Skip(i).Take(chunkSize).ToList();
                result.Add(chunk);
            }

            return result;
        }

        /// <summary>
        /// Hands the source's property changes to handler while listener lives. The listener is
        /// held weakly, so a long-lived source does not keep it alive, and the subscription is
        /// removed at the first change after the listener has been collected.
        /// </summary>
        public static void AddWeakPropertyChanged<T>(this INotifyPropertyChanged source, T listener, Action<T, PropertyChangedEventArgs> handler) where T : class
        {
            var weakListener = new WeakReference<T>(listener);
            PropertyChangedEventHandler relay = null;
            relay = (sender, args) =>
            {
                if (weakListener.TryGetTarget(out var target))
                    handler(target, args);
                else
                    source.PropertyChanged -= relay;
            };
            source.PropertyChanged += relay;
        }
    }
}
