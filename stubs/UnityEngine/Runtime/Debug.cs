// Stand-in for the Unity engine: Debug (logging to the console and the player log; debug lines recorded, not drawn).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
	// A Debug.DrawLine/DrawRay call as recorded by the stand-in.
	public sealed class DebugLine {
		public Vector3 start;
		public Vector3 end;
		public Color color;
		public float duration;
		public bool depthTest;
		public int frame;
		public float time;
	}

	// A message logged through Debug as recorded by the stand-in.
	public sealed class LogEntry {
		public LogType type;
		public string message;
		public string stackTrace;
		public Object context;
		public int frame;
	}

	public static class Debug {
		const int MaxRecorded = 100000;
		static readonly object logLock = new object();
		static readonly List<DebugLine> lines = new List<DebugLine>();
		static readonly List<LogEntry> logged = new List<LogEntry>();
		static readonly List<LogEntry> consoleEntries = new List<LogEntry>();

		public static bool developerConsoleVisible { get; set; }

		// Stand-in only: every line drawn since Engine.Reset (oldest first), and everything logged.
		public static IReadOnlyList<DebugLine> DrawnLines { get { return lines; } }
		public static IReadOnlyList<LogEntry> Logged { get { return logged; } }

		public static void Log(object message) { Write(LogType.Log, message, null, null); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, null, null); }
		public static void LogError(object message) { Write(LogType.Error, message, null, null); }

		public static void LogException(Exception exception) { LogException(exception, null); }
		public static void LogException(Exception exception, Object context) {
			Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, context, exception.StackTrace);
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color) { DrawLine(start, end, color, 0f, true); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { DrawLine(start, end, color, duration, true); }

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) {
			lock (logLock) {
				if (lines.Count >= MaxRecorded) lines.RemoveRange(0, MaxRecorded / 2);
				lines.Add(new DebugLine { start = start, end = end, color = color, duration = duration, depthTest = depthTest, frame = Time.frameCount, time = Time.time });
			}
		}

		public static void ClearDeveloperConsole() {
			lock (logLock) consoleEntries.Clear();
		}

		static void Write(LogType type, object message, Object context, string stackTrace) {
			string text = message == null ? "Null" : message.ToString();
			if (stackTrace == null) stackTrace = Environment.StackTrace;
			var entry = new LogEntry { type = type, message = text, stackTrace = stackTrace, context = context, frame = Time.frameCount };
			lock (logLock) {
				if (logged.Count >= MaxRecorded) logged.RemoveRange(0, MaxRecorded / 2);
				logged.Add(entry);
				if (type != LogType.Log && type != LogType.Warning) {
					consoleEntries.Add(entry);
					// A development player opens its developer console when an error is logged.
					developerConsoleVisible = true;
				}
				string prefix = type == LogType.Log ? "" : type + ": ";
				if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
					Console.Error.WriteLine(prefix + text);
				else
					Console.WriteLine(prefix + text);
				try {
					File.AppendAllText(Application.consoleLogPath, prefix + text + Environment.NewLine);
				} catch (IOException) { }
			}
			// Raised on whichever thread logged, unlike Unity, which raises logMessageReceived
			// only on the main thread.
			Application.RaiseLogMessage(text, stackTrace, type);
		}

		internal static void ResetState() {
			lock (logLock) {
				lines.Clear();
				logged.Clear();
				consoleEntries.Clear();
				developerConsoleVisible = false;
			}
		}
	}
}
