// Stand-in for MvvmCross 3: named only by the app's LinkerPleaseInclude (constructed there, nothing called on it).
namespace Cirrious.CrossCore.IoC
{
	public class MvxPropertyInjector
	{
	}
}
