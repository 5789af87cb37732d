/*
 * Holds a settable scrolling flag as an ICacherListHelper implementation.
 */
namespace Nortaren.Helpers
{
	public class CacherListHelper : ICacherListHelper
	{
		public bool IsScrolling { get; set; }
	}
}
