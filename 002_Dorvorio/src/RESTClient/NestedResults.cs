using System;

namespace RESTClient
{
    /// <summary>
    /// Nested Results format typically used in DRF Page object responses
    /// </summary>
    [Serializable]
    public sealed class NestedResults<T> : INestedResults<T>
    {
        public uint count;
        public T[] results;

        public void SetArray(T[] array)
        {
            results = array;
        }

        public void SetCount(uint count)
        {
            this.count = count;
        }

        /// <summary>
        /// These strings must equal the field names above. Renaming count or results means changing
        /// the matching string too.
        /// </summary>
        public string GetArrayField()
        {
            return "results";
        }

        public string GetCountField()
        {
            return "count";
        }
    }

}
