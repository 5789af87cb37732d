// Stand-in for MvvmCross 3: the app object that setup creates, and the app-start that runs once setup is done.
namespace Cirrious.MvvmCross.ViewModels
{
	public interface IMvxApplication
	{
	}

	public abstract class MvxApplication : IMvxApplication
	{
	}

	public interface IMvxAppStart
	{
		void Start(object hint = null);
	}
}
