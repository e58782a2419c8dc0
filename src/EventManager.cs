/*
 * Routes named change notifications through one shared instance: callers register delegates under
 * a string name, and a later fire for that name calls every delegate stored under it with the old
 * and new values.
 */
using System;
using System.Collections.Generic;

namespace TestGwd
{
    class EventManager
    {
        public const string TEST_CASE_STATUS_CHANGED = "TEST_CASE_STATUS_CHANGED";

        public static readonly EventManager INSTANCE = new EventManager();

        public delegate void PropertyChangeListener(Object oldValue, Object newValue);

        private Dictionary<string, PropertyChangeListener> listeners = new Dictionary<string, PropertyChangeListener>();

        public void addPropertyChangeListener(string name, PropertyChangeListener listener)
        {
            PropertyChangeListener current;
            listeners.TryGetValue(name, out current);
            // When the name is new, TryGetValue leaves current null, and null plus a delegate is
            // that delegate. Adding the same listener twice makes it run twice per fire.
            listeners[name] = current + listener;
        }

        public void firePropertyChange(string name, Object oldValue, Object newValue)
        {
            PropertyChangeListener listener;
            // A name with no listeners is a no-op.
            if (listeners.TryGetValue(name, out listener))
                listener(oldValue, newValue);
        }
    }
}
