/*
 * Extends the shared command settings with validation and defaults for this product. Both Ignore
 * flags are stored as bundle variables, so their values live in the engine and not in this object.
 * The verification overrides run their own rules before calling the base versions, so a rejected
 * action or setting throws before any base checks happen.
 */
using System;
using System.ComponentModel;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Resources;

namespace Intel.Deployment.Bootstrapper.CAS
{
    internal class CommandSettings : Intel.Deployment.Bootstrapper.CommandSettings
    {

        public bool IgnoreCertificates
        {
            get { return Bundle.GetBoolean("IIF_IgnoreCertificateRequirement"); }
            set { Bundle.SetBoolean("IIF_IgnoreCertificateRequirement", value); }
        }

        public bool IgnoreCacheStopped
        {
            get { return Bundle.GetBoolean("IIF_IgnoreCacheStoppedRequirement"); }
            set { Bundle.SetBoolean("IIF_IgnoreCacheStoppedRequirement", value); }
        }
        protected override void VerifyAction()
        {
            if (Action == IIFAction.UpdateReboot)
            {
                // UpdateReboot is rejected before the base checks run.
                throw new NotImplementedException(String.Format("The '{0}' command functionality is not implemented in this product's installer.", IIFAction.UpdateReboot));
            }
            base.VerifyAction();
        }

        protected override void VerifyPostParseSettings()
        {
            if (Action == IIFAction.Update)
            {
                // The product-type check applies only to Update, so other actions install on any
                // NT product type.
                VerifyNTProductType();
            }
            if (ForceDowngrade)
            {
                // Any request to force a downgrade throws, whatever the action.
                throw new Win32Exception(1639, "This setup program does not allow downgrades.");
            }

            base.VerifyPostParseSettings();
        }

        void VerifyNTProductType()
	    {
            bool productMatch;
	        SkuOS? targetOS      = Bundle.GetEnumOrNull<SkuOS>("SkuOS");
	        long?  systemNTType = Bundle.GetNumberOrNull("NTProductType");

            // MultiOS returns before the null checks, so a missing NTProductType does not matter
            // for that SKU.
            if(targetOS == SkuOS.MultiOS)
            {
                Log.WriteLine("Currently running the MultiOS SKU. Skipping NTProductType check.");
                return;
            }

	        if (targetOS == null)
		    { throw new Exception("Unable to retrieve variable: SkuOS"); }
	        if (systemNTType == null)
		    { throw new Exception("Unable to retrieve variable: NTProductType"); }

	        Log.WriteLine("Target NTProductType: " + (int)targetOS);
	        Log.WriteLine("System NTProductType: " + systemNTType);

            switch (targetOS)
            {
            case SkuOS.Enterprise:
                // Enterprise matches any product type other than 1. For example, a system value of
                // 3 matches, and 1 fails.
                productMatch = (systemNTType != 1); //it's not workstation
                break;
            case SkuOS.Workstation:
                productMatch = (systemNTType == 1); //it IS workstation
                break; 
            default:
                // Any other SkuOS value, including MultiOS, which is already handled above, leaves
                // productMatch false and throws below.
                productMatch = false;
                break;
            }

            if (!productMatch)
            {
                throw new Win32Exception(20002, "The system NTProductType does not match the one targeted by this setup package.");
            }
	    }

        protected override void SetDefaultValues()
        {
            // Both Ignore flags are reset to false before the base defaults are applied.
            IgnoreCertificates = false;
            IgnoreCacheStopped = false;
            
            base.SetDefaultValues();
        }
    }

}
