/*
 * Gathers SceneLoader components, filters them to a minimal set, sorts behaviours by scene and
 * name, prints loader state to a Terminal grid, and wraps SceneManager calls for loading and
 * reloading scenes. GetMinimumSceneLoaderSet builds on GetAllSceneLoaders, and the scene helpers
 * share no state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;

using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public class SceneLoaderUtils
{
    public static SceneLoader[] GetAllSceneLoaders( bool includeInactive )
    {
        var loaders = Object.FindObjectsOfType< SceneLoader >( includeInactive );
        // FindObjectsOfType already includes inactive objects when asked; otherwise only loaders
        // that are enabled on an active object are kept.
        if (includeInactive) return loaders;
        return loaders.Where( sl => sl.isActiveAndEnabled ).ToArray();
    }


    public static SceneLoader[] GetMinimumSceneLoaderSet( bool includeInactive )
    {
        var loaders = GetAllSceneLoaders( includeInactive );
        var activator = Object.FindObjectOfType< SceneActivator >();
        
        // only leave loaders with name starting '00' or parented to the activator
        return loaders.Where( x => x.name.StartsWith( "00" ) || (x.transform.parent != null && x.transform.parent.gameObject == activator.gameObject) ).ToArray();
    }


    public class SceneNameComparison: Comparer< MonoBehaviour >
    {
        public override int Compare( MonoBehaviour a, MonoBehaviour b )
        {
            string nameA = a.gameObject.scene.name;
            string nameB = b.gameObject.scene.name;
            
            int result = nameA.CompareTo( nameB );
            if (result == 0)
            {
                result = a.name.CompareTo( b.name );
                if (result == 0)
                {
                    // Instance IDs differ between objects, so two distinct objects with the same
                    // scene and name still get a fixed order.
                    result = a.GetInstanceID().CompareTo( b.GetInstanceID() );
                }
            }
            return result;
        }
    }
    
    
    public static void PrintLoaderInfo( SceneLoader[] loaders, Terminal terminal )
    {
    	int count = loaders.Length;
    	for (int i = 0; i < count; ++i)
    	{
    	    // Columns hold 23 rows and sit 40 characters apart, starting at x 78 and y 2; for
    	    // example, loader 25 lands at x 118, y 4.
    	    var x = (i / 23) * 40;
    	    var y = (i % 23);
    	    
    		terminal.PrintAt( x + 78, y + 2, loaders[i].ToDebugString() );
    	}
    }
    
    
    public static Scene LoadEmptyScene()
    {
        return SceneManager.LoadScene( "Empty", new LoadSceneParameters( LoadSceneMode.Single ) );
    }
    
    
    public static Scene LoadMainScene()
    {
        return SceneManager.LoadScene( 1, new LoadSceneParameters( LoadSceneMode.Single ) );
    }
    
    
    public static Scene UnloadNormalScenesAndReloadMainScene()
    {
        int sceneCount = SceneManager.sceneCount;
        for (int i = 0; i < sceneCount; ++i)
        {
            var scene = SceneManager.GetSceneAt( i );
            // Scenes with these two names stay loaded across the reload.
            if ((scene.name != "Universe_Ch1_Audio") &&
                (scene.name != "Audio-Music"))
            {
                SceneManager.UnloadSceneAsync( scene );
            }
        }
        // Loads additively so that the kept scenes survive loading build index 1.
        return SceneManager.LoadScene( 1, new LoadSceneParameters( LoadSceneMode.Additive ) );
    }
    
    
    public static string GetSceneInfo( Scene scene )
    {
        if (!scene.IsValid()) return "[Invalid Scene]";
        
        var roots = scene.GetRootGameObjects();
        string rootNames = string.Join( ", ", roots.Take( 3 ).Select( go => go.name ) );
        // Lists at most the first three root object names, wrapped in literal braces.
        return $"Scene '{scene.name}' path:{scene.path} buildIdx:{scene.buildIndex} {{{rootNames}}}";
    }
}
