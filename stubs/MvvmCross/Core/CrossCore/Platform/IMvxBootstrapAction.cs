// Stand-in for MvvmCross 3: an action that setup finds in the app assembly and runs (e.g. plugin bootstraps).
namespace Cirrious.CrossCore.Platform
{
	public interface IMvxBootstrapAction
	{
		void Run();
	}
}
