using Intel.Deployment.Bootstrapper.Attributes;
using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.Views
{
    /// <summary>
    /// The first page: the product's name and what the run will do.
    /// </summary>
    [NoInstallViewName("Intro")]
    public partial class IntroView : View
    {
        public IntroView()
            : base(new ResourceStringViewModel("IntroView_Text"))
        {
            InitializeComponent();
        }
    }
}
