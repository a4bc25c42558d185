/*
 * Records the object's position every stepDuration seconds and, each frame, draws the recorded
 * trail as connected debug lines.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugDrawPath : MonoBehaviour
{
	public float     stepDuration = 0.05f;
	public int       pathCount = 100;
	public Color     color = Color.green;
	
	List<Vector3> path = new List<Vector3>();
	float timer = 0.0f;

	void Update()
	{
		// Further each path out from their own location
		timer -= Time.deltaTime;
		if( timer < 0.0f )
		{
			path.Add( transform.position );
			// Only the newest pathCount points are kept; with the defaults, 100 points at 0.05 s
			// cover about the last 5 seconds.
			if( path.Count > pathCount )
				path.RemoveAt(0);

			timer = stepDuration;
		}

		// Draw all the lines now
		if( path.Count > 1 )
		{
			Vector3 last = path[0];
			for( int i = 1, e = path.Count; i < e; i++ )
			{
				var next = path[i];
				Debug.DrawLine( last, next, color );
				last = next;
			}
		}
		
	}
}
