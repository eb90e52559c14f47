using System;
using System.Collections.Generic;
using System.Linq;

namespace PelteMex.LWData
{
    /// <summary>
    /// A generic message bus that prevents memory leaks by using weak event references.
    /// Subscribers do not need to manually unsubscribe when they are disposed.
    /// </summary>
    public class WeakMessageSource<TMessage>
    {
        // Use a list of weak references instead of standard events.
        private readonly List<WeakReference<IWeakMessageHandler<TMessage>>> _listeners = new List<WeakReference<IWeakMessageHandler<TMessage>>>();

        /// <summary>
        /// Subscribes the object to the message bus. No need for a corresponding Unsubscribe call.
        /// </summary>
        public void Subscribe(IWeakMessageHandler<TMessage> handler)
        {
            // The handler is held only weakly, so the caller must keep its own strong reference or
            // the handler can be collected and silently stop receiving messages.
            _listeners.Add(new WeakReference<IWeakMessageHandler<TMessage>>(handler));
        }

        /// <summary>
        /// Explicitly removes a subscriber if needed before it is garbage collected.
        /// </summary>
        public void Unsubscribe(IWeakMessageHandler<TMessage> handler)
        {
            // Only the first live match is removed; a handler subscribed twice stays subscribed
            // once.
            var reference = _listeners.FirstOrDefault(l => l.TryGetTarget(out var target) && target == handler);
            if (reference != null)
            {
                _listeners.Remove(reference);
            }
        }

        /// <summary>
        /// Broadcasts a message to all active subscribers and safely cleans up dead references.
        /// </summary>
        public void Publish(TMessage message)
        {
            // Dead entries are gathered first because removing from the list while enumerating it
            // would throw.
            var deadReferences = new List<WeakReference<IWeakMessageHandler<TMessage>>>();

            foreach (var weakRef in _listeners.ToList())
            {
                // A snapshot is enumerated, so a handler may subscribe or unsubscribe during
                // Handle without disturbing this loop.
                if (weakRef.TryGetTarget(out var handler))
                {
                    // The subscriber is still alive; pass the message along
                    handler.Handle(message);
                }
                else
                {
                    // The subscriber was garbage collected; mark the reference for removal
                    deadReferences.Add(weakRef);
                }
            }

            // Clean up references that pointed to dead objects
            foreach (var dead in deadReferences)
            {
                _listeners.Remove(dead);
            }
        }

    }
}
