/*
 * Wraps a cleanup delegate as IDisposable so a using block runs it on exit; the generic form also
 * holds a value and passes it to the delegate.
 */
using System;

namespace Common.NetStandard
{
    public sealed class Disposer<T> : IDisposable
    {
        private readonly Action<T> _dispose;
        public T Value { get; }

        public Disposer(T value, Action<T> dispose)
        {
            _dispose = dispose;
            Value = value;
        }

        public void Dispose()
        {
            // A null delegate makes disposal do nothing.
            _dispose?.Invoke(Value);
        }
    }

    public sealed class Disposer : IDisposable
    {
        private readonly Action _dispose;

        public Disposer(Action dispose)
        {
            _dispose = dispose;
        }

        public void Dispose()
        {
            _dispose?.Invoke();
        }
    }
}
