// Engine stand-in: namespaces src/ imports but never uses; one placeholder type each so the imports resolve.
namespace UnityEngine.SocialPlatforms
{
    public enum UserScope { Global, FriendsOnly }
}

namespace UnityEngine.Serialization
{
    [System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : System.Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}
