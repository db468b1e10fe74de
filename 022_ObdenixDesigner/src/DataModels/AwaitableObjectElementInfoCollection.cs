/*
 * Adds an edit mode and an awaitable end-of-edit signal to an element collection. BeginEdit sets
 * the flag and creates a new TaskCompletionSource. EndEdit and SetCompleted clear the flag,
 * complete that task and drop it. EditCompleted lets callers wait for the current edit, and
 * returns an already completed task when no source exists. The flag and the source change together
 * under one lock.
 */
using System;
using System.Threading.Tasks;

namespace Obdenix.Designer.DataModels
{
    internal class AwaitableObjectElementInfoCollection : ObjectElementInfoCollection
    {
        private readonly object _lockObject = new object();
        private bool _inEditMode;
        private TaskCompletionSource _editCompletionSource;

        public bool InEditMode
        {
            get
            {
                lock (_lockObject)
                {
                    return _inEditMode;
                }
            }
        }

        public Task EditCompleted
        {
            get
            {
                lock (_lockObject)
                {
                    return _editCompletionSource?.Task ?? Task.CompletedTask;
                }
            }
        }

        public void SetEditMode(bool edit)
        {
            lock (_lockObject)
            {
                if (edit)
                {
                    _inEditMode = true;
                    // RunContinuationsAsynchronously keeps code that awaits EditCompleted from
                    // running inline inside TrySetResult while the lock is still held.
                    _editCompletionSource = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                }
                else
                {
                    _inEditMode = false;
                    _editCompletionSource?.TrySetResult();
                    _editCompletionSource = null;
                }
            }
        }

        public void BeginEdit()
        {
            SetEditMode(true);
        }

        public void EndEdit()
        {
            SetEditMode(false);
        }

        public void SetCompleted()
        {
            SetEditMode(false);
        }

        public void SetCanceled()
        {
            _editCompletionSource?.TrySetCanceled();
        }

        public void SetException(Exception e)
        {
            _editCompletionSource?.TrySetException(e);
        }
    }
}
