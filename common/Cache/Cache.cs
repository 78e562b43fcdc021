using System.Collections.Generic;

namespace Pro.Common.Cache
{
    /// <summary>
    /// Generates each key's value once and hands out the same value afterwards.
    /// </summary>
    public abstract class Cache<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _values = new Dictionary<TKey, TValue>();

        protected abstract TValue GenerateValue(TKey key);

        public TValue Get(TKey key)
        {
            lock (_values)
            {
                if (!_values.TryGetValue(key, out var value))
                {
                    value = GenerateValue(key);
                    _values.Add(key, value);
                }

                return value;
            }
        }
    }
}
