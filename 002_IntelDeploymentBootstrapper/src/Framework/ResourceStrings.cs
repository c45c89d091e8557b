using System.Collections.Generic;
using System.Resources;

namespace Intel.Deployment.Bootstrapper
{
    /// <summary>
    /// The string resources of the framework and of the product, looked up by name.
    /// </summary>
    public static class ResourceStrings
    {
        private static readonly List<ResourceManager> ResourceManagers = new List<ResourceManager>();

        /// <summary>
        /// Adds a resource manager; one that takes precedence is asked before those already added.
        /// </summary>
        public static void AddResourceManager(ResourceManager resourceManager, bool takesPrecedence = false)
        {
            ResourceManagers.Insert(takesPrecedence ? 0 : ResourceManagers.Count, resourceManager);
        }

        /// <summary>
        /// The first resource manager's string of that name, or null.
        /// </summary>
        public static string GetString(string name)
        {
            foreach (var resourceManager in ResourceManagers)
            {
                var value = resourceManager.GetString(name);
                if (value != null)
                {
                    return value;
                }
            }
            return null;
        }
    }

    public static class HResult
    {
        public static bool Succeeded(int status)
        {
            return status >= 0;
        }
    }
}
