// Stand-in for the Unity engine: Profiler memory sizes and ProfilerRecorder counters, measured from the stand-in's own objects and clock.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEngine.Profiling {
	public static class Profiler {
		// Every native object carries some bookkeeping of its own.
		internal const long ObjectBaseSize = 64;

		// Measured from the object: a mesh's vertex and index data, a texture's pixels (both as the Rendering side counts
		// them), plus the base size every object has.
		public static long GetRuntimeMemorySizeLong(Object o) {
			if (o == null) return 0;
			if (o is Mesh mesh) return ObjectBaseSize + mesh.runtimeMemorySize;
			if (o is Texture tex) return ObjectBaseSize + tex.runtimeMemorySize;
			return ObjectBaseSize;
		}
	}
}

namespace Unity.Profiling {
	public readonly struct ProfilerCategory {
		readonly string m_Name;
		public ProfilerCategory(string categoryName) { m_Name = categoryName; }
		public string Name { get { return m_Name ?? ""; } }

		public static ProfilerCategory Memory { get { return new ProfilerCategory("Memory"); } }
		public static ProfilerCategory Internal { get { return new ProfilerCategory("Internal"); } }

		public override string ToString() { return Name; }
	}

	[Flags]
	public enum ProfilerRecorderOptions {
		None = 0,
		StartImmediately = 1,
		WrapAroundWhenCapacityReached = 8,
		SumAllSamplesInFrame = 16,
		Default = WrapAroundWhenCapacityReached | SumAllSamplesInFrame
	}

	public struct ProfilerRecorderSample {
		readonly long m_Value;
		readonly long m_Count;
		internal ProfilerRecorderSample(long value, long count) { m_Value = value; m_Count = count; }
		public long Value { get { return m_Value; } }
		public override string ToString() { return "Value = " + m_Value + "; Count = " + m_Count; }
	}

	// One sample per frame. "Main Thread" takes the durations of the frames played since it started (Engine's clock, in
	// nanoseconds); the other counters are measured when read, at most one sample per frame (a later read in the same frame
	// updates it). Known counters: "Main Thread", "System Used Memory", "GC Used Memory", "GC Reserved Memory",
	// "Mesh Memory", "Mesh Count", "Texture Memory", "Texture Count", "Object Count". Others collect nothing.
	public struct ProfilerRecorder : IDisposable {
		internal sealed class State {
			public ProfilerCategory category;
			public string statName;
			public int capacity;
			public ProfilerRecorderOptions options;
			public bool running;
			public bool released;
			public bool wrapped;
			public readonly List<long> samples = new List<long>();
			public int syncedFrame;
			public int lastSampleFrame = -1;
		}

		static readonly List<State> s_States = new List<State>();

		State m_State;

		public ProfilerRecorder(ProfilerCategory category, string statName, int capacity = 1, ProfilerRecorderOptions options = ProfilerRecorderOptions.Default) {
			if (statName == null) throw new ArgumentNullException(nameof(statName));
			if (capacity < 1) throw new ArgumentException("Capacity must be at least 1.", nameof(capacity));
			m_State = new State { category = category, statName = statName, capacity = capacity, options = options };
			lock (s_States) s_States.Add(m_State);
			if ((options & ProfilerRecorderOptions.StartImmediately) != 0) Start();
		}

		public static ProfilerRecorder StartNew(ProfilerCategory category, string statName, int capacity = 1, ProfilerRecorderOptions options = ProfilerRecorderOptions.Default) {
			return new ProfilerRecorder(category, statName, capacity, options | ProfilerRecorderOptions.StartImmediately);
		}

		public bool Valid { get { return m_State != null && !m_State.released; } }
		public int Capacity { get { return Live().capacity; } }

		public long LastValue {
			get {
				State s = Live();
				Sync(s);
				return s.samples.Count > 0 ? s.samples[s.samples.Count - 1] : 0;
			}
		}

		public void Start() {
			State s = Live();
			if (s.running) return;
			s.running = true;
			s.syncedFrame = Time.frameCount;
			s.lastSampleFrame = -1;
		}

		public void CopyTo(List<ProfilerRecorderSample> outSamples, bool reset = false) {
			if (outSamples == null) throw new ArgumentNullException(nameof(outSamples));
			State s = Live();
			Sync(s);
			outSamples.Clear();
			foreach (long v in s.samples) outSamples.Add(new ProfilerRecorderSample(v, 1));
			if (reset) {
				s.samples.Clear();
				s.wrapped = false;
			}
		}

		public void Dispose() {
			if (m_State == null) return;
			m_State.released = true;
			m_State.running = false;
			lock (s_States) s_States.Remove(m_State);
			m_State = null;
		}

		State Live() {
			if (m_State == null) throw new InvalidOperationException("ProfilerRecorder object is not initialized or has been disposed.");
			return m_State;
		}

		static void Add(State s, long value) {
			if (s.samples.Count < s.capacity) {
				s.samples.Add(value);
			} else if ((s.options & ProfilerRecorderOptions.WrapAroundWhenCapacityReached) != 0) {
				s.samples.RemoveAt(0);
				s.samples.Add(value);
				s.wrapped = true;
			}
		}

		// Brings the samples up to the frame being played.
		static void Sync(State s) {
			if (s.released || !s.running) return;
			int frame = Time.frameCount;
			if (s.statName == "Main Thread") {
				int newFrames = frame - s.syncedFrame;
				s.syncedFrame = frame;
				if (newFrames <= 0) return;
				IReadOnlyList<double> times = Engine.FrameTimes;
				int take = Math.Min(newFrames, times.Count);
				for (int i = times.Count - take; i < times.Count; i++) Add(s, (long)(times[i] * 1e9));
				return;
			}
			long value;
			if (!Measure(s.statName, out value)) return;
			if (frame == s.lastSampleFrame && s.samples.Count > 0) {
				s.samples[s.samples.Count - 1] = value;
			} else {
				Add(s, value);
				s.lastSampleFrame = frame;
			}
		}

		static bool Measure(string statName, out long value) {
			value = 0;
			switch (statName) {
				case "System Used Memory": value = Environment.WorkingSet; return true;
				case "GC Used Memory": value = GC.GetTotalMemory(false); return true;
				case "GC Reserved Memory": value = GC.GetGCMemoryInfo().HeapSizeBytes; return true;
				case "Mesh Memory": value = SumLive<Mesh>(true); return true;
				case "Mesh Count": value = SumLive<Mesh>(false); return true;
				case "Texture Memory": value = SumLive<Texture>(true); return true;
				case "Texture Count": value = SumLive<Texture>(false); return true;
				case "Object Count":
					foreach (Object o in Object.AllLive()) value++;
					return true;
			}
			return false;
		}

		static long SumLive<T>(bool bytes) where T : Object {
			long sum = 0;
			foreach (Object o in Object.AllLive()) {
				if (o is T && o != null) sum += bytes ? UnityEngine.Profiling.Profiler.GetRuntimeMemorySizeLong(o) : 1;
			}
			return sum;
		}

		internal static void ResetState() {
			lock (s_States) {
				foreach (State s in s_States) {
					s.released = true;
					s.running = false;
				}
				s_States.Clear();
			}
		}
	}
}
