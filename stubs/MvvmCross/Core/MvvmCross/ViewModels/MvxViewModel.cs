// Stand-in for MvvmCross 3: base of view models. InitFromBundle calls every public instance method named Init,
// filling each parameter from the bundle by its exact name (see MvxInitCaller); Start runs after it.
namespace Cirrious.MvvmCross.ViewModels
{
	public interface IMvxViewModel
	{
		void Start();
	}

	public abstract class MvxViewModel : MvxNavigatingObject, IMvxViewModel
	{
		protected virtual void InitFromBundle(IMvxBundle parameters)
		{
			MvxInitCaller.CallInitMethods(this, parameters.Data);
		}

		public virtual void Start()
		{
		}

		internal void CallInitFromBundle(IMvxBundle parameters)
		{
			InitFromBundle(parameters);
		}
	}
}
