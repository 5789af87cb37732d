using System.Collections;

namespace Nortaren.Mobile.Droid.Controls
{
	/// <summary>
	/// One section of a BindableGroupListView: a header, the items and a footer, each with its template.
	/// A section without items is not shown.
	/// </summary>
	public class BindableGroupListViewSection
	{
		public object Header { get; set; }

		public IEnumerable Items { get; set; }

		public object Footer { get; set; }

		public int HeaderTemplateResource { get; set; }

		public int ItemTemplateResource { get; set; }

		public int FooterTemplateResource { get; set; }
	}
}
