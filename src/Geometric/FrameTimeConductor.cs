/*
 * Decides which kind of time-sliced work may run in the current frame, and a lower enum value wins
 * over a higher one. A caller keeps calling TryPerformOperationInFrame each frame until it returns
 * true, does its work, and then calls SetOperationDone. That call frees the slot but stamps the
 * frame, so no new operation starts until the next frame. Awake sets the shared Instance that
 * callers use.
 */
using UnityEngine;
using UnityEngine.Rendering;

// ReSharper disable once CheckNamespace
namespace Geometric
{
    public class FrameTimeConductor : UniverseBehaviour
    {
        public enum Operation
        {
            None           = 0,
            Saving         = 10,
            Culling        = 20,
            DynamicLoading = 30,
        }

        private Operation _lastFrameOperation;
        private Operation _currentFrameOperation;
        private int       _lastOperationFrame;
        /// <summary>
        /// False right after a takeover, so the new holder's next call is granted even when
        /// multiples are not allowed. Once it is true, a caller that passes false for multiples is
        /// refused again.
        /// </summary>
        private bool      _isCurrentOperationGranted;
        private static FrameTimeConductor _instance;
        public static FrameTimeConductor Instance => _instance;
        public static bool Initialized => _instance != null;

        private void Awake()                                                  
        { 
            _instance = this;
            
            SceneActivator                                        
                .SleepUntilScenesLoaded(this, null);              
        }                                                                   

        public Operation CurrentOperation => _currentFrameOperation;
        /// <summary>
        /// While no operation holds the frame, this reports the one that finished last instead of
        /// None.
        /// </summary>
        public Operation LatestOperation  => CurrentOperation == Operation.None ? _lastFrameOperation : _currentFrameOperation;

        /// <summary>
        /// Attempts to perform a given operation on this frame.
        /// </summary>
        /// <returns>True if we can perform the operation. False if we must push it to the next frame.</returns>
        public bool TryPerformOperationInFrame(Operation operation, bool allowMultipleOfSameOperation = true)
        {
            if (_currentFrameOperation == Operation.None)
            {
                // If SetOperationDone ran at frame 100, a request made later in frame 100 returns
                // false, and the first request in frame 101 is granted.
                if (Time.frameCount != _lastOperationFrame)
                {
                    SetCurrentFrameOperation(operation);
                    _isCurrentOperationGranted = true;
                    return true;
                }
                return false;
            }

            // A taken-over frame is granted on the taker's next call even when multiples are not
            // allowed.
            if (_currentFrameOperation == operation && (allowMultipleOfSameOperation || !_isCurrentOperationGranted))
            {
                _isCurrentOperationGranted = true;
                return true;
            }

            // When DynamicLoading (30) holds the frame and Saving (10) asks, Saving takes the slot
            // ungranted and waits until its next call. DynamicLoading's later calls then return
            // false, because 10 is not greater than 30. The operation that was displaced is not
            // told about it.
            if (_currentFrameOperation > operation)
            {
                SetCurrentFrameOperation(operation);
                _isCurrentOperationGranted = false;
                return false;
            }

            return false;
        }

        public void SetOperationDone(Operation operation)
        {
            // Only the current holder can release the frame, so a call for any other operation is
            // ignored.
            if (_currentFrameOperation != operation)
                return;
            
            _lastOperationFrame = Time.frameCount;
            _lastFrameOperation = _currentFrameOperation;
            _currentFrameOperation = Operation.None;
        }
        
        private void SetCurrentFrameOperation(Operation operation)
        {
            if (_currentFrameOperation == operation) 
                return;
            
            _currentFrameOperation = operation;
        }
    }
}
