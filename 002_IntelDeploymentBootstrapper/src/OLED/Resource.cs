/*
 * Gives this product's strings by name from one resource manager, which is created on first use.
 */
namespace Intel.Deployment.Bootstrapper.OLED
{
    /// <summary>
    /// This product's strings (Resource.resx).
    /// </summary>
    public class Resource
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // Created once and then reused; the base name must be the full name of the
                // embedded resource in this assembly.
                return resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Intel.Deployment.Bootstrapper.OLED.Resource", typeof(Resource).Assembly));
            }
        }

        public static string ProductName
        {
            get { return ResourceManager.GetString("ProductName"); }
        }
    }
}
