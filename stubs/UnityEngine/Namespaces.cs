// Stand-in for engine namespaces that game files import without using a type of them
// (UnityEngine.Animations, Assertions, Rendering, Serialization, SocialPlatforms).
namespace UnityEngine.Animations { internal static class Placeholder { } }
namespace UnityEngine.Assertions { internal static class Placeholder { } }
namespace UnityEngine.Rendering { internal static class Placeholder { } }
namespace UnityEngine.Serialization { internal static class Placeholder { } }
namespace UnityEngine.SocialPlatforms { internal static class Placeholder { } }
