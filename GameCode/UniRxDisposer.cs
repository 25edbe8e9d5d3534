using System;

namespace GameCode
{
    /// <summary>
    /// Holds a subscription that its own callback can dispose, since the callback is written
    /// before Subscribe returns it.
    /// </summary>
    public class UniRxDisposer : IDisposable
    {
        public IDisposable disposable;

        public void Dispose()
        {
            disposable?.Dispose();
        }
    }
}
