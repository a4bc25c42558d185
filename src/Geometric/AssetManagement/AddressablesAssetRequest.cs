/*
 * Loads one asset through Addressables and reports the outcome through the base request's success
 * and failure triggers. StartRequest begins an asynchronous load and can route its completion
 * through a simulated delay. InternalLoadImmediately and InternalForceEnd block on
 * WaitForCompletion instead. InternalRelease hands the handle back to Addressables.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Geometric.AssetManagement
{
    public class AddressablesAssetRequest<T> : AssetRequest<T> where T : UnityEngine.Object
    {
        public override void StartRequest()
        {
            base.StartRequest();
            _addressablesRequest = Addressables.LoadAssetAsync<T>(Address);

            if (AssetManager.Instance.SimulatedDelay > 0)
            {
                _addressablesRequest.Completed += DelayedComplete;
            }
            else
            {
                _addressablesRequest.Completed += HandleRequestCompleted;
            }
        }

        protected override void InternalLoadImmediately()
        {
            base.InternalLoadImmediately();
            _addressablesRequest = Addressables.LoadAssetAsync<T>(Address);
            InternalForceEnd();
        }

        protected override void InternalForceEnd()
        {
            base.InternalForceEnd();
            // A handle from a load that was never started is not valid, and then there is no
            // result to wait for.
            if (!_addressablesRequest.IsValid())
            {
                // nothing to do here
                return;
            }
            
            Asset = _addressablesRequest.WaitForCompletion() as T;
            if (_addressablesRequest.Status == AsyncOperationStatus.Failed)
            {
                TriggerFailure();
            }
            else
            {
                TriggerSuccess();
            }
        }

        private async void DelayedComplete(AsyncOperationHandle handle)
        {
            // Task.Delay takes milliseconds, and the cast truncates, so a SimulatedDelay of 12.7
            // waits 12 ms before completion is handled.
            await Task.Delay((int)AssetManager.Instance.SimulatedDelay);
            HandleRequestCompleted(handle);
        }

        private void HandleRequestCompleted(AsyncOperationHandle handle)
        {
            // Ignores a completion for any handle other than the one now stored in
            // _addressablesRequest.
            if (!handle.Equals(_addressablesRequest))
            {
                return;
            }

            // A failed or invalid handle is reported as a failure and leaves Asset unchanged.
            if (!handle.IsValid() || handle.Status == AsyncOperationStatus.Failed)
            {
                TriggerFailure();
                return;
            }
            Asset = handle.Result as T;
            TriggerSuccess();
        }

        protected override void InternalRelease()
        {
            base.InternalRelease();
            if (_addressablesRequest.IsValid())
            {
                // Releasing through Addressables lets it drop its own reference to the loaded
                // asset.
                Addressables.Release(_addressablesRequest);
            }
        }

        private AsyncOperationHandle _addressablesRequest;
    }
}
