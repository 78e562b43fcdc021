using System;

namespace Pro.Common.Components
{
    /// <summary>
    /// Runs OnDispose once, however often Dispose is called.
    /// </summary>
    public abstract class DisposableBase : IDisposable
    {
        private bool _isDisposed;

        protected abstract void OnDispose(bool disposeObjects);

        public void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;
            OnDispose(true);
        }
    }
}
