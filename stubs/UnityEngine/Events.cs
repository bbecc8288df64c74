// Stand-in for the game engine's events: a list of listeners called in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal List<Delegate> _calls = new List<Delegate>();

        public void RemoveAllListeners()
        {
            _calls.Clear();
        }

        // The listeners' methods, so the start can find the button wired to a method.
        public IEnumerable<string> ListenerNames()
        {
            foreach (Delegate d in _calls) yield return d.Method.Name;
        }

        /// <summary>
        /// Instantiate passes every listener to the clone through this, aimed at the copied
        /// targets; Unity clones only persistent listeners, so AddListener ones are dropped.
        /// </summary>
        internal UnityEventBase Copy(Func<object, object> copyCall)
        {
            UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (Delegate d in _calls) copy._calls.Add((Delegate)copyCall(d));
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            _calls.Add(call);
        }

        public void Invoke()
        {
            foreach (Delegate d in _calls.ToArray()) ((UnityAction)d)();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            _calls.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in _calls.ToArray()) ((UnityAction<T0>)d)(arg0);
        }
    }
}
