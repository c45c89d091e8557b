/*
 * Plugs this product into the shared bootstrapper by supplying its own CommandSettings and
 * registering its resources and bundle name.
 */
namespace Intel.Deployment.Bootstrapper.OLED
{
    public class OLEDBA : Intel.Deployment.Bootstrapper.BA
    {
        #region BA functions

        protected override void InitializeSettings()
        {
            this.CommandSettings = new CommandSettings();
            this.CommandSettings.Initialize(this);
        }

        protected override void InitializeStringResources()
        {
            // The bundle name and this product's resource manager are set before the base string
            // setup runs.
            Bundle.Name = Resource.ProductName;
            ResourceStrings.AddResourceManager(Resource.ResourceManager);
            base.InitializeStringResources();
        }

        #endregion
    }
}
