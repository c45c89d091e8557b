/*
 * SKU feature-set and target-OS values. SkuOS is read from the SkuOS bundle variable.
 */
namespace Intel.Deployment.Bootstrapper.CAS
{
    enum SkuFeatureSet
    {
	    Entry = 0,
	    Full  = 1,
	    Trial = 2
    }
    enum SkuOS
    {
	    Workstation = 1,
	    Enterprise  = 3,
        MultiOS     = 5
    }
}
