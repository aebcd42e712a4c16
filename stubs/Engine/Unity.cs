// Stand-in for the Unity engine: only the plain types and members the mod's parts call; nothing is drawn.
namespace UnityEngine;

public static class Mathf
{
	public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
	public static int Min(int a, int b) => a < b ? a : b;
}

public record struct Color(float r, float g, float b);

public record struct Vector2(float x, float y);

public record struct Rect(float x, float y, float width, float height)
{
	public Vector2 center => new(x + width / 2f, y + height / 2f);
	public float yMax => y + height;
}

public static class GUI
{
	public static void BeginGroup(Rect r) { }
	public static void EndGroup() { }
}

public enum TextAnchor { UpperLeft, MiddleLeft }

public class Texture2D
{
	public string name;
}
