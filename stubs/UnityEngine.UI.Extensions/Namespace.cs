// Stand-in for the Unity UI Extensions package: the game imports namespace UnityEngine.UI.Extensions
// but uses none of its types, so a placeholder makes the namespace exist.
namespace UnityEngine.UI.Extensions
{
	internal static class Placeholder { }
}
