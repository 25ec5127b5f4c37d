// Stand-in: the IAsyncResult that the Guide stand-in hands out for a box, a pane or the storage selector.
using System;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    sealed class GuideResult : IAsyncResult
    {
        readonly AsyncCallback callback;
        readonly ManualResetEvent done = new ManualResetEvent(false);

        public GuideResult(AsyncCallback callback, object state)
        {
            this.callback = callback;
            AsyncState = state;
        }

        public object Value { get; private set; }
        public PlayerIndex Pad { get; set; }
        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return done; } }
        /// <summary>
        /// This is false even for the storage selector, which completes inside its Begin call.
        /// </summary>
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get; private set; }

        public void Complete(object value)
        {
            Value = value;
            IsCompleted = true;
            done.Set();
            if (callback != null)
            {
                callback(this);
            }
        }
    }
}
