/*
 * Returns a fixed build-time text that never changes at run time.
 */
namespace Nortaren.ViewModels.Helpers
{
	public static class BuildTimeHelper
	{
		public static string BuildTime
		{
			get
			{
				return "28.05.2015 12:24";
			}
		}
	}
}
