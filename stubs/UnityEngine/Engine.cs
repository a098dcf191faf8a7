// Plain stand-in for the Unity engine, which can't be had here: it holds only the members the
// project calls. Engine services the host sets up: log, play mode, time, screen, input; attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Logging.</summary>
	public static class Debug
	{
		public static void LogError(object message) => Console.Error.WriteLine(message);
	}

	/// <summary>Whether the game is playing (false in the editor preview).</summary>
	public static class Application
	{
		public static bool isPlaying { get; set; } = true;
	}

	/// <summary>Frame time, set by the host each frame.</summary>
	public static class Time
	{
		public static float deltaTime { get; set; }
	}

	/// <summary>Screen size in pixels.</summary>
	public static class Screen
	{
		public static int width { get; set; } = 1024;
		public static int height { get; set; } = 768;
	}

	/// <summary>Input axes, whose values the host sets.</summary>
	public static class Input
	{
		private static readonly Dictionary<string, float> ms_oAxes = new Dictionary<string, float>();

		public static float GetAxis(string axisName) => ms_oAxes.TryGetValue(axisName, out float aValue) ? aValue : 0f;

		// Stub only: sets the value GetAxis returns for the axis.
		public static void SetAxis(string axisName, float value) => ms_oAxes[axisName] = value;
	}

	/// <summary>Marks a field the engine serializes.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	/// <summary>Places a component in the editor's Add Component menu.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
		}
	}
}
