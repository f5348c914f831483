using System.Collections.Generic;

namespace UnityFramework.Helpers
{
    /// <summary>
    /// A queue that drops its oldest items past a limit.
    /// </summary>
    public class FixedSizedQueue<T> : Queue<T>
    {
        private readonly int _limit;

        public FixedSizedQueue(int limit)
        {
            _limit = limit;
        }

        /// <summary>
        /// new only hides Queue&lt;T&gt;.Enqueue, so a call through a Queue&lt;T&gt; reference
        /// skips the limit.
        /// </summary>
        public new void Enqueue(T item)
        {
            base.Enqueue(item);
            while (Count > _limit)
                Dequeue();
        }
    }
}
