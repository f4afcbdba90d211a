// Stands in for Unity's UnityEngine.Assertions and UnityEngine.SocialPlatforms: the tree only imports them, so each holds one empty internal type.
namespace UnityEngine.Assertions { static class Assert { } }
namespace UnityEngine.SocialPlatforms { static class Social { } }
