// Stand-in for the person holding the phone: the one source of answers for the dialog stand-in's
// confirms and the camera stand-in's scans. The example host feeds it from standard input; tests
// feed it with Enqueue.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GalveTro.Stubs
{
    public static class DeviceInput
    {
        static readonly object Gate = new object();
        static readonly Queue<string> Queued = new Queue<string>();
        static TaskCompletionSource<string> _waiting;

        /// <summary>
        /// Gives an answer: to the question waiting now, or else to the next one asked.
        /// </summary>
        public static void Enqueue(string answer)
        {
            if (!TryAnswer(answer))
            {
                lock (Gate) Queued.Enqueue(answer);
            }
        }

        /// <summary>
        /// Answers the question waiting now; false when none waits.
        /// </summary>
        public static bool TryAnswer(string answer)
        {
            TaskCompletionSource<string> waiting;
            lock (Gate)
            {
                waiting = _waiting;
                _waiting = null;
            }
            waiting?.TrySetResult(answer);
            return waiting != null;
        }

        internal static Task<string> AskAsync()
        {
            lock (Gate)
            {
                if (Queued.Count > 0) return Task.FromResult(Queued.Dequeue());
                _waiting = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                return _waiting.Task;
            }
        }
    }
}
