/*
 * Shows a loading canvas with a bar instantiated from an Addressables prefab. The bar is requested
 * each time the component is enabled and destroyed when it is disabled. Update hooks the screen
 * into the current SceneActivator and drives two alpha fades over real time: a fade-in that starts
 * when the bar arrives and a fade-out that starts from Hide. When both flags are set, hiding takes
 * precedence, and at its end the object deactivates itself.
 */
using System.Collections.Generic;
using Geometric.AssetManagement;
using UnityEngine;

namespace Geometric.UI
{
    public class LoadingScreen : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _mainCanvas;
        [SerializeField] private string _prefabAddress;
        [SerializeField] private RectTransform _prefabRoot;
                
        [Header("Fade In Transition")]
        [SerializeField] private bool _shouldFadeIn;
        [SerializeField] private float _fadeInDuration;
        [SerializeField] private AnimationCurve _fadeInCurve;
        
        [Header("Fade Out Transition")]
        [SerializeField] private List<GameObject> _deactivateOnHide;
        [SerializeField] private bool _shouldFade;
        [SerializeField] private float _fadeDuration;
        [SerializeField] private AnimationCurve _fadeCurve;

        private bool _isShowing;
        private bool _isHiding;
        
        private float _fadeStartTime;
        private SceneActivator _hookedActivator;

        private AddressablesAssetLoader<GameObject> _prefabLoader;
        private GameObject _loadedBarInstance;

        private void OnEnable()
        {
            // A fresh loader is made on every enable because OnDisable clears the previous one.
            _prefabLoader             =  new AddressablesAssetLoader<GameObject>();
            _prefabLoader.OnSuccess   += HandleLoadingBarLoaded;
            _prefabLoader.OnFailure   += HandleLoadingBarFailed;
            _prefabLoader.LoadAsset(_prefabAddress);
        }

        private void OnDisable()
        {
            _prefabLoader.Clear();
            if (_loadedBarInstance != null)
            {
                // The bar's BG children are collected again on the next load; objects assigned in
                // the inspector stay.
                _deactivateOnHide.RemoveAll(go => go != null && go.transform.parent == _loadedBarInstance.transform);
                Destroy(_loadedBarInstance);
                _loadedBarInstance = null;
            }
        }

        /// <summary>
        /// Only direct children of the bar are scanned, and those whose names contain "BG" are
        /// added so that Hide turns them off along with the inspector-assigned objects.
        /// </summary>
        private void HandleLoadingBarLoaded(GameObject prefab)
        {
            if (_shouldFadeIn)
            {
                _mainCanvas.alpha = 0f;
                // Real time is used so that the fade still runs when Time.timeScale is zero.
                _fadeStartTime = Time.realtimeSinceStartup;
                _isShowing = true;
            }
            else
            {
                _mainCanvas.alpha = 1f;
            }

            _loadedBarInstance = Instantiate(prefab, _prefabRoot);
            for (int i = 0; i < _loadedBarInstance.transform.childCount; i++)
            {
                if (_loadedBarInstance.transform.GetChild(i).name.Contains("BG"))
                {
                    _deactivateOnHide ??= new List<GameObject>();
                    _deactivateOnHide.Add(_loadedBarInstance.transform.GetChild(i).gameObject);
                }
            }
        }

        /// <summary>
        /// On failure no bar is created and the canvas alpha is left unchanged.
        /// </summary>
        private void HandleLoadingBarFailed()
        {
        }


        /// <summary>
        /// Stops any fade-in in progress. Without a fade-out the object stays active and is only
        /// made transparent; with one, alpha restarts from 1 before Update takes over.
        /// </summary>
        public void Hide()
        {
            _isShowing = false;

            for (int i = 0; i < _deactivateOnHide.Count; i++)
            {
                _deactivateOnHide[i].SetActive(false);
            }
            if (_shouldFade)
            {
                _mainCanvas.alpha = 1f;
                _isHiding = true;
                _fadeStartTime = Time.realtimeSinceStartup;
            }
            else
            {
                _mainCanvas.alpha = 0f;
            }
        }

        void Update()
        {
            // Comparing against the last hooked activator makes HookLoadingScreen run once per
            // activator instance, and again whenever a new instance replaces it.
            if (SceneActivator.instance != _hookedActivator && SceneActivator.instance != null)
            {
                _hookedActivator = SceneActivator.instance;
                _hookedActivator.HookLoadingScreen(this);
            }


            if (_isHiding)
            {
                float timeElapsed = Time.realtimeSinceStartup - _fadeStartTime;
                // The curve is sampled at elapsed time divided by duration. With a duration of 0.5
                // and 0.25 seconds elapsed, it reads the curve at 0.5. The last frame can sample
                // past 1.
                _mainCanvas.alpha   = _fadeCurve.Evaluate(timeElapsed / _fadeDuration);
                if (timeElapsed > _fadeDuration)
                {
                    _isHiding = false;
                    // Deactivating runs OnDisable, which destroys the bar. Alpha is then reset to
                    // 1 so the next showing starts visible unless a fade-in sets it to 0.
                    gameObject.SetActive(false);
                    // reset the canvas safety
                    _mainCanvas.alpha = 1;
                }
            }
            else
            {
                if (_isShowing)
                {
                    float timeElapsed = Time.realtimeSinceStartup - _fadeStartTime;
                    _mainCanvas.alpha = _fadeInCurve.Evaluate(timeElapsed / _fadeInDuration);
                    if (timeElapsed > _fadeInDuration)
                    {
                        _isShowing = false;
                        // Snaps to full alpha so the last sampled curve value is not left in
                        // place.
                        _mainCanvas.alpha = 1f;
                    }
                }
            }
        }
    }
}
