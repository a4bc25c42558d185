// Stand-in for the Unity engine: Application (data folder, console log file, loading priority) and SystemInfo (this machine).
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine {
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Application {
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static string persistentPath;
		static ThreadPriority loadingPriority = ThreadPriority.Normal;

		public static event LogCallback logMessageReceived;

		/// <summary>
		/// A fixed string in this stub, whereas Unity reports the version of the engine that is
		/// running.
		/// </summary>
		public static string unityVersion { get { return "2021.3.0f1"; } }

		// A folder of this process under the temp folder, created on first use; it outlives Engine.Reset as player data does.
		public static string persistentDataPath {
			get {
				if (persistentPath == null) {
					// Unity builds this path from the company and product names, so it stays the
					// same from run to run; here each process gets a new folder.
					string path = Path.Combine(Path.GetTempPath(), "UnityStandIn", Environment.ProcessId.ToString());
					Directory.CreateDirectory(path);
					persistentPath = path.Replace('\\', '/');
				}
				return persistentPath;
			}
		}

		// The player log, next to the persistent data as on a desktop player.
		public static string consoleLogPath { get { return persistentDataPath + "/Player.log"; } }

		public static ThreadPriority backgroundLoadingPriority {
			get { return loadingPriority; }
			set { loadingPriority = value; }
		}

		internal static void RaiseLogMessage(string condition, string stackTrace, LogType type) {
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}

		internal static void ResetState() {
			loadingPriority = ThreadPriority.Normal;
			logMessageReceived = null;
		}
	}

	public enum DeviceType { Unknown = 0, Desktop = 3 }

	// Read from this machine; there is no GPU here, so the graphics values are those of Unity's null device.
	public static class SystemInfo {
		static string cpuName;
		static string model;

		public static string deviceName { get { return Environment.MachineName; } }
		/// <summary>
		/// Fixed in this stub, whereas Unity reports the actual kind of device, such as Handheld on
		/// phones.
		/// </summary>
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }
		public static string operatingSystem { get { return RuntimeInformation.OSDescription + " " + (Environment.Is64BitOperatingSystem ? "64bit" : "32bit"); } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024L * 1024L)); } }
		public static string graphicsDeviceName { get { return "Null Device"; } }
		public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
		public static int graphicsMemorySize { get { return 0; } }

		public static string deviceModel {
			get {
				if (model == null) {
					string product = ReadFirstLine("/sys/class/dmi/id/product_name");
					string vendor = ReadFirstLine("/sys/class/dmi/id/sys_vendor");
					if (!string.IsNullOrEmpty(product))
						model = string.IsNullOrEmpty(vendor) ? product : product + " (" + vendor + ")";
					else
						model = RuntimeInformation.OSArchitecture + " " + (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "Mac" : "PC");
				}
				return model;
			}
		}

		public static string processorType {
			get {
				if (cpuName == null) {
					cpuName = Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER");
					if (string.IsNullOrEmpty(cpuName) && File.Exists("/proc/cpuinfo")) {
						try {
							foreach (string line in File.ReadLines("/proc/cpuinfo")) {
								int colon = line.IndexOf(':');
								if (colon > 0 && line.Substring(0, colon).Trim() == "model name") {
									cpuName = line.Substring(colon + 1).Trim();
									break;
								}
							}
						} catch (IOException) { } catch (UnauthorizedAccessException) { }
					}
					if (string.IsNullOrEmpty(cpuName))
						cpuName = RuntimeInformation.ProcessArchitecture.ToString();
				}
				return cpuName;
			}
		}

		static string ReadFirstLine(string path) {
			try {
				if (File.Exists(path)) {
					string text = File.ReadAllText(path).Trim();
					int nl = text.IndexOf('\n');
					return nl >= 0 ? text.Substring(0, nl).Trim() : text;
				}
			} catch (IOException) { } catch (UnauthorizedAccessException) { }
			return null;
		}
	}
}
