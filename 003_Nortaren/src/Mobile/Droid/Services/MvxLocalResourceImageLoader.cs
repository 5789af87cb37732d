using Android.App;
using Nortaren.Mobile.Droid.Controls;

namespace Nortaren.Mobile.Droid.Services
{
	/// <summary>
	/// Finds the drawable of an image path "res:name"; 0 when the app has none of that name.
	/// </summary>
	public class MvxLocalResourceImageLoader : IMvxLocalResourceImageLoader<int>
	{
		public const string ResourcePrefix = "res:";

		public int Load(string localPath)
		{
			var name = localPath.StartsWith(ResourcePrefix) ? localPath.Substring(ResourcePrefix.Length) : localPath;
			var context = Application.Context;
			return context.Resources.GetIdentifier(name, "drawable", context.PackageName);
		}
	}
}
