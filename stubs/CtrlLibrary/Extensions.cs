// Stand-in for CtrlLibrary (the maker's library, not served): only the members that this product calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CtrlLibrary.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Converts a value to <typeparamref name="T"/>; null and DBNull give the default of <typeparamref name="T"/>.
        /// </summary>
        public static T ConvertTo<T>(this object value)
        {
            return ConvertTo(value, default(T));
        }

        /// <summary>
        /// Converts a value to <typeparamref name="T"/>; null and DBNull give <paramref name="defaultValue"/>.
        /// </summary>
        public static T ConvertTo<T>(this object value, T defaultValue)
        {
            if (value == null || value == DBNull.Value)
            {
                return defaultValue;
            }

            if (value is T)
            {
                return (T)value;
            }

            Type targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (targetType.IsEnum)
            {
                return (T)(value is string ? Enum.Parse(targetType, (string)value, true) : Enum.ToObject(targetType, value));
            }

            return (T)System.Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Tries to convert a string to <typeparamref name="T"/>: an enum (by name, ignoring case, or by number) or any convertible type.
        /// </summary>
        public static bool TryConvert<T>(this string value, out T result)
        {
            result = default(T);
            if (value == null)
            {
                return false;
            }

            Type targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (targetType.IsEnum)
                {
                    result = (T)Enum.Parse(targetType, value.Trim(), true);
                }
                else
                {
                    result = (T)System.Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
                }
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (InvalidCastException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }

        /// <summary>
        /// Tries to convert a value to <typeparamref name="T"/>; a Guid is read from 16 bytes or from its string forms.
        /// <paramref name="result"/> is left as it is when the value can't be converted.
        /// </summary>
        public static bool TryConvert<T>(this object value, ref T result)
        {
            if (value is T)
            {
                result = (T)value;
                return true;
            }

            if (typeof(T) == typeof(Guid))
            {
                Guid guid;
                byte[] bytes = value as byte[];
                if (bytes != null && bytes.Length == 16)
                {
                    result = (T)(object)new Guid(bytes);
                    return true;
                }
                if (value is string && Guid.TryParse((string)value, out guid))
                {
                    result = (T)(object)guid;
                    return true;
                }
            }
            return false;
        }
    }

    public static class EnumerableExtensions
    {
        /// <summary>
        /// Orders a sequence by a text key in natural order: runs of digits compare by their number ("C2" before "C10").
        /// </summary>
        public static IOrderedEnumerable<T> OrderNaturallyBy<T>(this IEnumerable<T> source, Func<T, string> keySelector)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (keySelector == null)
            {
                throw new ArgumentNullException("keySelector");
            }

            return source.OrderBy(keySelector, NaturalComparer.Instance);
        }

        private sealed class NaturalComparer : IComparer<string>
        {
            public static readonly NaturalComparer Instance = new NaturalComparer();

            public int Compare(string x, string y)
            {
                if (x == null || y == null)
                {
                    return x == null ? (y == null ? 0 : -1) : 1;
                }

                int i = 0, j = 0;
                while (i < x.Length && j < y.Length)
                {
                    if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                    {
                        int startX = i, startY = j;
                        while (i < x.Length && char.IsDigit(x[i])) i++;
                        while (j < y.Length && char.IsDigit(y[j])) j++;
                        string numberX = x.Substring(startX, i - startX).TrimStart('0');
                        string numberY = y.Substring(startY, j - startY).TrimStart('0');
                        int result = numberX.Length != numberY.Length
                            ? numberX.Length.CompareTo(numberY.Length)
                            : string.CompareOrdinal(numberX, numberY);
                        if (result != 0)
                        {
                            return result;
                        }
                    }
                    else
                    {
                        int result = string.Compare(x, i, y, j, 1, StringComparison.OrdinalIgnoreCase);
                        if (result != 0)
                        {
                            return result;
                        }
                        i++;
                        j++;
                    }
                }
                return (x.Length - i).CompareTo(y.Length - j);
            }
        }
    }
}
