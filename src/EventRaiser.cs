/*
 * Defines EventArgs<T>, which carries one read-only Value, and extension methods that invoke an
 * event delegate only when it is non-null. An event with no subscribers can therefore be raised
 * without a null guard at each call site.
 */
namespace Renmenia
{
    using System;
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }
        public T Value { get; private set; }
    }
    public static class EventRaiser
    {
        public static void Raise(this EventHandler handler, object sender)
        {
            if (handler == null) return;
            handler(sender, EventArgs.Empty);
        }
        /// <summary>
        /// Builds one EventArgs&lt;T&gt; per call, and every subscriber of a multicast handler
        /// receives that same instance.
        /// </summary>
        public static void Raise<T>(this EventHandler<EventArgs<T>> handler, object sender, T value)
        {
            if (handler == null) return;
            handler(sender, new EventArgs<T>(value));
        }
        public static void Raise<T>(this EventHandler<T> handler, object sender, T value) where T : EventArgs
        {
            if (handler == null) return;
            handler(sender, value);
        }
        public static void Raise<T>(this EventHandler<EventArgs<T>> handler, object sender, EventArgs<T> value)
        {
            if (handler == null) return;
            handler(sender, value);
        }
    }
}
