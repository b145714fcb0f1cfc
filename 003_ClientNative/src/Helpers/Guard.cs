/*
 * Argument checks that throw the standard exceptions. ProcessMessage maps
 * ArgumentOutOfRangeException to ArgumentOutOfRange and the other two (ArgumentNullException
 * included) to ArgumentIncompatible.
 */
using System;

namespace Caltavio.VidSeg.Client.Helpers
{
    public static class Guard
    {
        public static void NotNull(object value, string paramName)
        {
            if (value is null)
                throw new ArgumentNullException(paramName);
        }

        public static void NotNullOrWhiteSpace(string value, string paramName)
        {
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException($"[{paramName}] must not be empty.", paramName);
        }

        public static T MustBeBetweenOrEqualTo<T>(this T value, T low, T high, string paramName) where T : IComparable<T>
        {
            // Both bounds are inclusive: 5.MustBeBetweenOrEqualTo(1, 5, "x") returns 5, and 6
            // throws. The value is returned so the call can sit inside an assignment.
            if (value.CompareTo(low) < 0 || value.CompareTo(high) > 0)
                throw new ArgumentOutOfRangeException(paramName, value, $"[{paramName}] must be between {low} and {high}.");
            return value;
        }
    }
}
