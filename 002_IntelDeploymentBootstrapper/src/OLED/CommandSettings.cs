/*
 * Tightens the shared bootstrapper command settings for this product. Once the base defaults are
 * set, an Active display becomes PassiveAtEnd and a Prompt restart becomes Automatic. Verification
 * rejects an Active display or a Layout action with NotImplementedException before handing over to
 * the base checks.
 */
namespace Intel.Deployment.Bootstrapper.OLED
{
    using System;
    using Display = Intel.Deployment.Bootstrapper.Display;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    internal class CommandSettings : Intel.Deployment.Bootstrapper.CommandSettings
    {
        /// <summary>
        /// Assigns default values to the command's settings when they've not been provided.
        /// </summary>
        protected override void SetDefaultValues()
        {
            // The base defaults run first, so the overrides below act on values that are already
            // filled in.
            base.SetDefaultValues();

            if (Display.Active == this.Display)
            {
                // this setup only supports UX Level None & PassiveAtEnd
                this.Display = Display.PassiveAtEnd;
                // Logs the display mode from the original command next to the one now assigned.
                Log.WriteLine("The initial command specified '{0}' display mode. It has been reassigned to '{1}'.", this.Command.Display,this.Display);
            }

            if (Restart.Prompt == this.Restart)
            {
                // The restart then happens without asking, in keeping with the non-interactive
                // display modes.
                this.Restart = Restart.Automatic;
            }
        }

        protected override void VerifyDisplay()
        {
            if (Display.Active == this.Display)
            {
                throw new NotImplementedException(string.Format("The '{0}' display command functionality is not implemented in this product's installer.", this.Display));
            }

            base.VerifyDisplay();
        }

        protected override void VerifyAction()
        {
            // Layout is rejected here before the base verification runs.
            if (IIFAction.Layout == this.Action)
            {
                throw new NotImplementedException(string.Format("The '{0}' command functionality is not implemented in this product's installer.", IIFAction.Layout));
            }

            base.VerifyAction();
        }
    }
}
