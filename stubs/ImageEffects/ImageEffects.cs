// Stand-in for UnityStandardAssets.ImageEffects (legacy image effects): the game imports it and uses no type.
namespace UnityStandardAssets.ImageEffects
{
	internal static class Placeholder { }
}
