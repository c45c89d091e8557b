namespace Intel.Deployment.Bootstrapper
{
    /// <summary>
    /// The framework's strings (Resource.resx): button texts, and the messages of the error codes that
    /// IndicateError reports, named ErrorMessage_&lt;code&gt;.
    /// </summary>
    public class Resource
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                return resourceMan ?? (resourceMan = new global::System.Resources.ResourceManager("Intel.Deployment.Bootstrapper.Resource", typeof(Resource).Assembly));
            }
        }

        public static string Button_Uninstall
        {
            get { return ResourceManager.GetString("Button_Uninstall"); }
        }
    }
}
