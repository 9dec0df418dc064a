/*
 * Minimal signal types. SignalBase keeps a list of listener delegates, and each Signal variant,
 * with zero to three arguments, passes its arguments to every listener through Invoke. Listeners
 * run in the order they were added.
 */
using System;
using System.Collections.Generic;

namespace Survival.Signals
{
    public class SignalBase<TListener> where TListener : Delegate
    {
        private readonly List<TListener> _listeners = new List<TListener>();

        public void Listen(TListener listener)
        {
            // Duplicates are allowed, so the same delegate added twice runs twice per Fire.
            _listeners.Add(listener);
        }

        public void Unlisten(TListener listener)
        {
            // Removes only the first equal delegate.
            _listeners.Remove(listener);
        }

        protected void Invoke(Action<TListener> call)
        {
            // The snapshot lets listeners Listen or Unlisten during a fire; such changes take
            // effect from the next Fire.
            foreach (var listener in _listeners.ToArray())
            {
                call(listener);
            }
        }
    }

    public class Signal : SignalBase<Action>
    {
        public void Fire()
        {
            Invoke(l => l());
        }
    }

    public class Signal<T> : SignalBase<Action<T>>
    {
        public void Fire(T value)
        {
            Invoke(l => l(value));
        }
    }

    public class Signal<T1, T2> : SignalBase<Action<T1, T2>>
    {
        public void Fire(T1 first, T2 second)
        {
            Invoke(l => l(first, second));
        }
    }

    public class Signal<T1, T2, T3> : SignalBase<Action<T1, T2, T3>>
    {
        public void Fire(T1 first, T2 second, T3 third)
        {
            Invoke(l => l(first, second, third));
        }
    }
}
