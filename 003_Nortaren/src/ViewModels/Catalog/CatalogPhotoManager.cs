/*
 * Static, process-wide holder for the catalog list title visibility and list image height.
 */
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.DAL;

namespace Nortaren.ViewModels.Catalog
{
	public static class CatalogPhotoManager
	{

		public static bool IsTitleNoVisibleInList { get; set; }
		public static int ImageHeightInList { get; set; }
	}

}
