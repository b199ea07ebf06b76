using System.Collections.Generic;

namespace EVVONEX.Anvil
{
    /// <summary>
    /// The client's settings by name, as the loader found them at start.
    /// </summary>
    public sealed class AnvilConfig
    {
        private readonly Dictionary<string, object> mValues;

        public AnvilConfig(Dictionary<string, object> values)
        {
            mValues = values;
        }

        /// <summary>
        /// The setting's value, or default(T) when it is missing or of another type.
        /// </summary>
        public T GetValue<T>(string key)
        {
            object value;
            if (mValues.TryGetValue(key, out value) && value is T)
            {
                return (T)value;
            }

            return default(T);
        }
    }
}
