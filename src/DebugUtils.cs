/*
 * Collects debug helpers: a disposable Timer that measures the time from its construction to
 * Dispose, debug-line crosses, a marker for null or empty strings, and a file path beside the
 * console log.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;

public static class DebugUtils
{
	/// <summary>
	/// In a using block it times the block: timing starts in the constructor, and
	/// elapsedMilliseconds is filled only in Dispose, so it reads 0 before that.
	/// </summary>
	public class Timer : IDisposable
	{
		Stopwatch timer = new Stopwatch();

		string name;
		public long elapsedMilliseconds;
		System.Action<string> logCallback;

		public Timer( string name, System.Action<string> logCallback )
		{
			this.timer.Reset();
			this.timer.Start();
			this.name = name;
			this.logCallback = logCallback;
		}

		public void Dispose()
		{
			timer.Stop();
			this.elapsedMilliseconds = timer.ElapsedMilliseconds;
			if( this.logCallback != null )
			{
				// The log text reads like "Load: 12 ms". GetTimer passes no callback, so nothing
				// is logged and the result is only in elapsedMilliseconds.
				string msg = string.Format( "{0}: {1} ms", name, timer.ElapsedMilliseconds );
				this.logCallback( msg );
			}
		}
	}

	static GUIStyle debugStyleValue = null;

	public static Timer GetTimer() { return new Timer( null, null ); }
	public static Timer GetTimerWithLog( string name ) { return new Timer( name, delegate ( string msg ) { UnityEngine.Debug.Log( msg ); } ); }
	public static Timer GetTimerWithCustomLog( string name, System.Action<string> logCallback ) { return new Timer( name, logCallback ); }


	public static void DrawCross( Vector3 position )
	{
		// With a duration of Time.deltaTime, the cross stays visible for about one frame.
		DrawCross( position, Vector3.up, 1.0f, Color.white, Time.deltaTime );
	}

	public static void DrawCross( Vector3 position, Color color, float duration )
	{
		DrawCross( position, Vector3.up, 1.0f, color, duration );
	}

	public static string GetStringNullCheck( string s )
	{
		if ( s == null )
		{ 
			return "[null]";
		}
		if ( s.Length == 0 )
		{
			return "[empty]";
		}
		return s;
	}

	public static void DrawCross( Vector3 position, Vector3 upDir, float size, Color color, float duration )
	{
		// LookRotation turns forward onto upDir, so the rotated left and up axes span the plane
		// perpendicular to it. Each line is size long and centered on position; with the defaults,
		// both arms lie in the horizontal plane and reach 0.5 to either side.
		Quaternion rot = Quaternion.LookRotation( upDir );
		Vector3 dir0 = rot * Vector3.left * 0.5f * size;
		Vector3 dir1 = rot * Vector3.up * 0.5f * size;

		UnityEngine.Debug.DrawLine( position + dir0, position - dir0, color, duration );
		UnityEngine.Debug.DrawLine( position + dir1, position - dir1, color, duration );
	}

    /// <summary>
    /// Returns the path of the given log file in the folder of the console log,
    /// or null when there is no console log path.
    /// </summary>
    public static string GetConsoleLogPath( string logName )
    {
        var logPath = Application.consoleLogPath;
        if ( string.IsNullOrEmpty( logPath ) )
        {
            return null;
        }
        return Path.GetDirectoryName( logPath ) + "/" + logName;
    }
}
