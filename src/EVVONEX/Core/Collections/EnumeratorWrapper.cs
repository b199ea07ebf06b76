using System.Collections.Generic;

namespace EVVONEX.Core.Collections
{
    /// <summary>
    /// Lets a struct enumerator be walked with foreach without boxing: GetEnumerator hands out
    /// the enumerator it was made with.
    /// </summary>
    public struct EnumeratorWrapper<T, TEnumerator> where TEnumerator : struct, IEnumerator<T>
    {
        private TEnumerator mEnumerator;

        public EnumeratorWrapper(TEnumerator enumerator)
        {
            mEnumerator = enumerator;
        }

        public TEnumerator GetEnumerator()
        {
            return mEnumerator;
        }
    }
}
