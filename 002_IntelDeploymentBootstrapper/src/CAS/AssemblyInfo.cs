// The bootstrapper application that Burn's factory creates from this assembly.
[assembly: Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication(typeof(Intel.Deployment.Bootstrapper.CAS.CASBA))]
