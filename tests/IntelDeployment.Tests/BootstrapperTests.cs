using System;
using System.IO;
using System.Linq;
using BurnHost;
using Xunit;

namespace Intel.Deployment.Tests
{
    /// <summary>Starts the applications through the Burn stand-in: factory, Run, engine callbacks.</summary>
    public class BootstrapperTests
    {
        public static Engine Start(string application, params string[] args)
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "IntelDeployment.slnx"))) root = Path.GetDirectoryName(root);
            var engine = new Engine(args);
            engine.Run(Path.Combine(root, "002_IntelDeploymentBootstrapper", "bin", application));
            return engine;
        }

        /// <summary>Lists the assemblies of the AppDomain it is created in.</summary>
        public class AssemblyList : MarshalByRefObject
        {
            public string[] Names() { return AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetName().Name).ToArray(); }
        }

        [Fact]
        public void SilentRunGoesFromCommandLineToApplyWithoutWpf()
        {
            var engine = Start("RSTe", "/quiet", "-nogui", "-IASM_HOST", "srv", "--version=1.0.0.0", "--package=Driver,Absent", "NAME=VALUE");

            Assert.Equal(0, engine.ExitCode);
            Assert.Equal("1", engine.Variables["RSTe_SuppressGUI"]);
            Assert.Equal("VALUE", engine.Variables["NAME"]);
            Assert.Equal("/s /v/qn /v\"HOST=\\\"srv\\\"\"", engine.Variables["ASMCommand"]);
            Assert.Equal("5", engine.Variables["WixBundleAction"]);
            Assert.Equal(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ActionState.Install, engine.Packages.Single().Execute);

            var list = (AssemblyList)engine.Domain.CreateInstanceFromAndUnwrap(typeof(AssemblyList).Assembly.Location, typeof(AssemblyList).FullName);
            Assert.Contains("Intel.Deployment.Bootstrapper.RSTe", list.Names());
            Assert.Empty(list.Names().Intersect(new[] { "PresentationFramework", "PresentationCore", "WindowsBase", "System.Xaml" }));
        }
    }
}
