/*
 * Runs scene load and unload requests on SceneLoader objects one at a time. A request either goes
 * straight into the running queue, or into a wait list that holds it until ProcessWaitList moves
 * everything into the queue. When an idle queue gets its first operation, the queue lowers
 * Application.backgroundLoadingPriority and starts that operation. Each operation's finish
 * callback then starts the next one, and the saved priority is restored once the queue is empty.
 * The immediate methods skip the queue and pass no callback.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Geometric.DynamicLoading
{
    public class DynamicSceneLoadingQueue
    {
        /// <summary>
        /// A default instance has a null SceneLoader, and IsValid reports false for it;
        /// AddToWaitList relies on this to detect a failed Find.
        /// </summary>
        private struct DynamicLoadingOperation
        {
            public SceneLoader SceneLoader;
            public bool IsUnloading;
            public OperationType OperationType;

            public bool IsValid()
            {
                return SceneLoader != null;
            }

            /// <summary>
            /// Only the direction is compared, so UnloadAssets and UnloadScene count as the same
            /// direction and do not cancel each other.
            /// </summary>
            public bool CancelsOut(DynamicLoadingOperation other)
            {
                return IsUnload != other.IsUnload;
            }

            public bool IsUnload
            {
                get { return OperationType == OperationType.UnloadAssets || OperationType == OperationType.UnloadScene; }
            }
        }

        private enum OperationType
        {
            Default,
            LoadAssets,
            UnloadAssets,
            LoadScene,
            UnloadScene
        }

        /// <summary>
        /// First-in, first-out; the head is removed before it executes, so the running operation is
        /// tracked only by _currentOperationLoader.
        /// </summary>
        private List<DynamicLoadingOperation> _runningOperationQueue = new List<DynamicLoadingOperation>();
        /// <summary>
        /// Holds at most one entry per SceneLoader, because AddToWaitList merges repeated requests.
        /// </summary>
        private List<DynamicLoadingOperation> _waitList = new List<DynamicLoadingOperation>();

        /// <summary>
        /// Saved when an idle queue starts, and written back when NextOperation finds the queue
        /// empty.
        /// </summary>
        private ThreadPriority _previousPriority;

        /// <summary>
        /// Stays set after its operation finishes until the next operation starts or the queue
        /// drains; a non-null value means the queue is busy.
        /// </summary>
        private SceneLoader _currentOperationLoader;

        public void EnqueueLoading(SceneLoader sceneLoader, bool waitForSafeZone = false)
        {
            var systemOp = new DynamicLoadingOperation
            {
                SceneLoader = sceneLoader,
                OperationType = OperationType.LoadAssets
            };

            if (waitForSafeZone)
            {
                AddToWaitList(systemOp);
                return;
            }

            TryExecuteOperation(systemOp);
        }

        /// <summary>
        /// unloadCompletely picks UnloadScene; otherwise UnloadAssets, which ExecuteSceneUnload
        /// routes to UnloadSceneAssets.
        /// </summary>
        public void EnqueueUnloading(SceneLoader sceneLoader, bool waitForSafeZone = false,
            bool unloadCompletely = false)
        {
            var systemOp = new DynamicLoadingOperation
            {
                SceneLoader = sceneLoader,
                OperationType = unloadCompletely ? OperationType.UnloadScene : OperationType.UnloadAssets
            };

            if (waitForSafeZone)
            {
                AddToWaitList(systemOp);
                return;
            }

            TryExecuteOperation(systemOp);
        }

        /// <summary>
        /// Bypasses both the queue and the wait list, and its completion does not advance the
        /// queue.
        /// </summary>
        public void LoadSceneImmediate(SceneLoader sceneLoader)
        {
            ExecuteSceneLoad(sceneLoader, true);
        }

        /// <summary>
        /// Like LoadSceneImmediate, it bypasses the queue and passes no finish callback.
        /// </summary>
        public void UnloadSceneImmediate(SceneLoader sceneLoader, bool unloadCompletely)
        {
            ExecuteSceneUnload(sceneLoader, true,
                unloadCompletely ? OperationType.UnloadScene : OperationType.UnloadAssets);
        }

        /// <summary>
        /// Ignored unless the loader is the one currently executing; otherwise it completes that
        /// operation and advances the queue without waiting for its callback.
        /// </summary>
        public void ForceFinishLoad(SceneLoader sceneLoader)
        {
            if (_currentOperationLoader != sceneLoader)
                return;

            sceneLoader.ForceFinishLoading();
            HandleOperationFinished(sceneLoader);
        }

        /// <summary>
        /// Entries are appended to the running queue in wait-list order, and only the first can
        /// start the queue if it was idle.
        /// </summary>
        public void ProcessWaitList()
        {
            foreach (DynamicLoadingOperation operation in _waitList)
            {
                TryExecuteOperation(operation);
            }

            _waitList.Clear();
        }

        public bool HasLoadingInWaitList()
        {
            return _waitList.Count > 0;
        }

        /// <summary>
        /// Also true for a loader whose operation has finished but is still recorded as current.
        /// </summary>
        public bool HasPendingOperation(SceneLoader sceneLoader)
        {
            if (_currentOperationLoader == sceneLoader)
            {
                return true;
            }

            foreach (DynamicLoadingOperation op in _waitList)
            {
                if (op.SceneLoader == sceneLoader)
                    return true;
            }

            foreach (DynamicLoadingOperation op in _runningOperationQueue)
            {
                if (op.SceneLoader == sceneLoader)
                    return true;
            }

            return false;
        }

        private void TryExecuteOperation(DynamicLoadingOperation operation)
        {
            _runningOperationQueue.Add(operation);
            // Example: A is enqueued on an idle queue, giving count 1 and a null current loader,
            // so A starts. Then B is enqueued; count is 1 again but the current loader is A, so B
            // waits for A's callback.
            if (_runningOperationQueue.Count == 1 && _currentOperationLoader == null)
            {
                _previousPriority = Application.backgroundLoadingPriority;
                Application.backgroundLoadingPriority = ThreadPriority.Low;
                NextOperation();
            }
        }

        /// <summary>
        /// A second request for the same loader never adds an entry. If it is the opposite
        /// direction, both requests are dropped; if it is the same direction, the new one is
        /// discarded and the existing entry is kept.
        /// </summary>
        private void AddToWaitList(DynamicLoadingOperation operation)
        {
            DynamicLoadingOperation existing = _waitList.Find(x => x.SceneLoader == operation.SceneLoader);
            if (!existing.IsValid())
            {
                _waitList.Add(operation);
                return;
            }

            if (existing.CancelsOut(operation))
            {
                _waitList.Remove(existing);
            }
        }

        /// <summary>
        /// Every queued operation's callback comes here and moves on to the next queued operation;
        /// the loader argument is not used.
        /// </summary>
        private void HandleOperationFinished(SceneLoader loader)
        {
            NextOperation();
        }

        /// <summary>
        /// Called both to start an idle queue and from every finish callback, so each completed
        /// operation pulls exactly one more.
        /// </summary>
        private void NextOperation()
        {
            if (_runningOperationQueue.Count == 0)
            {
                _currentOperationLoader = null;
                Application.backgroundLoadingPriority = _previousPriority;
                return;
            }

            DynamicLoadingOperation operation = _runningOperationQueue[0];
            _runningOperationQueue.RemoveAt(0);
            Execute(operation);
        }

        /// <summary>
        /// Sets the current loader before dispatching, so HasPendingOperation and ForceFinishLoad
        /// see it during the call.
        /// </summary>
        private void Execute(DynamicLoadingOperation operation)
        {
            SceneLoader systemLoader = operation.SceneLoader;
            _currentOperationLoader = systemLoader;

            if (operation.IsUnload)
            {
                ExecuteSceneUnload(systemLoader, false, operation.OperationType);
                return;
            }

            ExecuteSceneLoad(systemLoader, false);
        }

        private void ExecuteSceneLoad(SceneLoader sceneLoader, bool immediate)
        {
            Scene sceneIfLoaded = sceneLoader.GetSceneIfLoaded();
            // A scene that is invalid or not yet loaded gets a full async load; one that is
            // already loaded is passed to EnsureSceneLoaded instead.
            if (!sceneIfLoaded.IsValid() || !sceneIfLoaded.isLoaded)
            {
                sceneLoader.LoadSceneAsync(immediate ? null : HandleOperationFinished, immediate);
                return;
            }
            sceneLoader.EnsureSceneLoaded(immediate ? null : HandleOperationFinished, immediate);
        }

        /// <summary>
        /// Any type other than UnloadAssets takes the full-unload path.
        /// </summary>
        private void ExecuteSceneUnload(SceneLoader sceneLoader, bool immediate, OperationType type)
        {
            if (type == OperationType.UnloadAssets)
            {
                sceneLoader.UnloadSceneAssets(immediate ? null : HandleOperationFinished, immediate);
                return;
            }
            sceneLoader.UnloadSceneAsync(immediate ? null : HandleOperationFinished, immediate);
        }
    }
}
