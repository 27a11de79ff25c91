// Stand-in for the DemosRays namespace (a ray-effects demo package): the game imports it and uses no type.
namespace DemosRays
{
	internal static class Placeholder { }
}
