/*
 * Builds a text report for a position: one line for each scene SceneManager counts, with its load,
 * dirty and physics-scene state, then each collider hit by a downward sphere cast above the
 * position.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public static class DebugPhysics
{
    /// <summary>
    /// Returns a string that can be logged that describes the current physics runtime
    /// </summary>
    public static string DebugDump( Vector3 pos )
    {
        string s = "RaycastToFindInitialWorld debug dump:\n";
        s += string.Format( " - Player pos: {0}\n", pos );

        // 1) dump all scenes and their physics state
        int count = SceneManager.sceneCount;
        s += " - Scenes:\n";
        for( int i = 0; i < count; i++ )
        {
            var scene = SceneManager.GetSceneAt( i );
            var physics = scene.GetPhysicsScene();
            // {1,38} right-aligns the scene name in 38 columns, and {n,-5} left-aligns each bool
            // in 5, the length of False, so the columns line up.
            s += string.Format( "   - {0,2}: {1,38}: isLoaded {2,-5} isDirty: {3,-5} physics.IsValid: {4,-5} physics.IsEmpty: {5,-5}\n",
                i,
                scene.name,
                scene.isLoaded,
                scene.isDirty,
                physics.IsValid(),
                physics.IsEmpty() );
        }

        // A sphere of radius 1 starts 1.5 units above pos and travels down with no distance limit,
        // so colliders anywhere beneath it are reported.
        RaycastHit[] hits = Physics.SphereCastAll( pos + Vector3.up * 1.5f, 1.0f, Vector3.down );
        s += " - SphereCast hits:\n";
        for( int i = 0, c = hits.Length; i < c; i++ )
        {
            RaycastHit hit = hits[i];
            s += string.Format( "    - {0} '{1}'\n",
                hit.point,
                hit.collider.GetFullPathName() );
        }

        return s;
    }
}
