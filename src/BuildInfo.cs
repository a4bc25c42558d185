/*
 * Turns build data and device information into aligned multi-line text for logs.
 * GetBuildInfoString combines the version field and Unity version with fixed labels, then lays out
 * the semicolon-separated compileFlags two per line. GetSystemInfoString reads only SystemInfo and
 * needs no instance.
 */
using System;
using UnityEngine;

/// <summary>
/// Container for information passed at compile-time.
/// </summary>
public class BuildInfo : MonoBehaviour
{
	public string version;
	public string buildScenario;
	public string compileFlags;
	public bool scriptDebugging;

	/// <summary>
	/// Returns a string representing the current build info.
	/// </summary>
	public string GetBuildInfoString()
	{
		string r = "UNIVERSE_BUILD_VERSION : " + this.version;
		r += "\nunityVersion           : " + Application.unityVersion;
		r += "\nScripting backend      :";
		r += " Mono";
		r += "\nBuild type             :";
		r += " Release";
		r += "\nScript debugging       :";
		r += " Disabled";

		r += "\nCompile flags          :";
		r += " UNITY_STANDALONE_WIN";
		if ( !String.IsNullOrEmpty( this.compileFlags ) )
		{
			// The prefix is a newline plus 25 spaces, so each flag line starts at column 25, under
			// the values of the lines above.
			r += "\n".PadRight( 26, ' ' );
			string[] strs = this.compileFlags.Split( ';' );
			// Flags go out in pairs: the body takes strs[i] and strs[i+1] and advances i once
			// more. For "A;B;C" it writes "A;B", a padded newline, then "C;". That last entry
			// keeps a trailing semicolon because no partner remains, and nothing follows it.
			for ( int i = 0; i < strs.Length; i++ )
			{
				string csv = strs[i] + ";" + ( i + 1 < strs.Length ? strs[i + 1] : string.Empty );
				i++;
				r += csv + ( i + 1 < strs.Length ? "\n".PadRight( 26, ' ' ) : string.Empty );
			}
		}
		r += "\n";
		return r;
	}

	/// <summary>
	/// Returns a string representation describing this system and device 
	/// </summary>
	public static string GetSystemInfoString()
	{
		string sysInfo = "BuildInfo.GetSystemInfoString:";
		sysInfo += "\n  deviceName            : " + SystemInfo.deviceName;
		sysInfo += "\n  deviceModel           : " + SystemInfo.deviceModel;
		sysInfo += $"\n  {nameof( SystemInfo.deviceType )}            : {SystemInfo.deviceType}";
		sysInfo += "\n  operatingSystem       : " + SystemInfo.operatingSystem;
		sysInfo += "\n  graphicsDeviceName    : " + SystemInfo.graphicsDeviceName;
		sysInfo += "\n  graphicsDeviceVersion : " + SystemInfo.graphicsDeviceVersion;
		sysInfo += $"\n  {nameof( SystemInfo.graphicsMemorySize )}    : {SystemInfo.graphicsMemorySize}";
		sysInfo += $"\n  {nameof( SystemInfo.processorCount )}        : {SystemInfo.processorCount}";
		sysInfo += "\n  processorType         : " + SystemInfo.processorType;
		sysInfo += $"\n  {nameof( SystemInfo.systemMemorySize )}      : {SystemInfo.systemMemorySize}";

		return sysInfo;
	}
}
