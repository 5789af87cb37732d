// Stand-in for MvvmCross 3: a base class whose latest constructed instance is reachable as Instance.
namespace Cirrious.CrossCore.Core
{
	public abstract class MvxSingleton<TInterface>
		where TInterface : class
	{
		public static TInterface Instance { get; private set; }

		protected MvxSingleton()
		{
			Instance = this as TInterface;
		}
	}
}
