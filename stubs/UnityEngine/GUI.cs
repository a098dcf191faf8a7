// Plain stand-in for the Unity engine, which can't be had here: it holds only the members the
// project calls. Immediate-mode GUI: draws nothing, records what is drawn and takes queued clicks.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>Font style of a GUIStyle.</summary>
	public enum FontStyle
	{
		Normal,
		Bold,
		Italic,
		BoldAndItalic
	}

	/// <summary>Text alignment of a GUIStyle.</summary>
	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight
	}

	/// <summary>The look of a GUIStyle in one state.</summary>
	public class GUIStyleState
	{
		public Color textColor { get; set; }
	}

	/// <summary>The look of a GUI element.</summary>
	public class GUIStyle
	{
		public FontStyle fontStyle { get; set; }
		public int fontSize { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public TextAnchor alignment { get; set; }
	}

	/// <summary>A layout option; the stand-in ignores it.</summary>
	public sealed class GUILayoutOption
	{
		internal GUILayoutOption()
		{
		}
	}

	/// <summary>Fixed-position GUI calls.</summary>
	public static class GUI
	{
		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;

		public static void BeginGroup(Rect position)
		{
		}

		public static void EndGroup()
		{
		}

		public static void Box(Rect position, string text)
		{
		}
	}

	/// <summary>Automatic-layout GUI calls; records labels, buttons and sliders for the host.</summary>
	public static class GUILayout
	{
		private static readonly List<string> ms_oDrawn = new List<string>();
		private static readonly List<string> ms_oClicks = new List<string>();
		private static readonly Dictionary<int, float> ms_oSliderValues = new Dictionary<int, float>();
		private static int ms_nSliderCount;

		// Stub only: the text of each label and button, and "[slider 0.250]" per slider, since Clear.
		public static IReadOnlyList<string> Drawn => ms_oDrawn;

		// Stub only: forgets what was drawn and restarts the slider count; queued input stays.
		public static void Clear()
		{
			ms_oDrawn.Clear();
			ms_nSliderCount = 0;
		}

		// Stub only: the next Button drawn with this text returns true once.
		public static void Click(string buttonText) => ms_oClicks.Add(buttonText);

		// Stub only: the index-th slider drawn since Clear returns this value once.
		public static void SetSlider(int index, float value) => ms_oSliderValues[index] = value;

		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) => scrollPosition;

		public static void EndScrollView()
		{
		}

		public static void BeginVertical(params GUILayoutOption[] options)
		{
		}

		public static void EndVertical()
		{
		}

		public static void BeginHorizontal(params GUILayoutOption[] options)
		{
		}

		public static void EndHorizontal()
		{
		}

		public static void Space(float pixels)
		{
		}

		public static void FlexibleSpace()
		{
		}

		public static void Label(string text, params GUILayoutOption[] options) => ms_oDrawn.Add(text);
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => ms_oDrawn.Add(text);

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			ms_oDrawn.Add(text);
			return ms_oClicks.Remove(text);
		}

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			if (ms_oSliderValues.Remove(ms_nSliderCount++, out float aQueued))
				value = aQueued;
			ms_oDrawn.Add(string.Format(CultureInfo.InvariantCulture, "[slider {0:F3}]", value));
			return value;
		}

		public static GUILayoutOption Width(float width) => new GUILayoutOption();
		public static GUILayoutOption Height(float height) => new GUILayoutOption();
		public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption();
		public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
		public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption();
	}
}
