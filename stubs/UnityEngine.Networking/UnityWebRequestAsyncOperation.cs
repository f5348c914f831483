// Stand-in for UnityEngine.Networking.UnityWebRequestAsyncOperation (Unity engine): what SendWebRequest returns; a coroutine
// that yields it resumes once the HTTP exchange has ended.
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly Task _task;

        // task == null: the request ended at once (it could not be sent).
        internal UnityWebRequestAsyncOperation(Task task)
        {
            _task = task;
            if (task == null)
            {
                MarkDone();
            }
        }

        public override bool isDone
        {
            get { return _task == null ? base.isDone : _task.IsCompleted; }
        }
    }
}
