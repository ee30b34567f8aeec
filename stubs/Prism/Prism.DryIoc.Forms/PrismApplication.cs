// Stand-in for Prism.DryIoc.Forms: PrismApplication, the XAML root of App, on the container below.
using Prism.Ioc;

namespace Prism.DryIoc
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer initializer)
            : base(initializer)
        {
        }

        protected override IContainerExtension CreateContainerExtension() => new DryIocContainerExtension();
    }
}
