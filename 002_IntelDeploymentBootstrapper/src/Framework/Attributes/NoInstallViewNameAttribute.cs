using System;

namespace Intel.Deployment.Bootstrapper.Attributes
{
    /// <summary>
    /// The name that a run with nothing to install shows for a page.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class NoInstallViewNameAttribute : Attribute
    {
        public NoInstallViewNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
