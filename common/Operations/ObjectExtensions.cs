namespace Pro.Common.Operations
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Null-safe equality: two nulls are equal, a null and a value are not.
        /// </summary>
        public static bool Equal<T>(this T value, T other)
        {
            return Equals(value, other);
        }
    }
}
