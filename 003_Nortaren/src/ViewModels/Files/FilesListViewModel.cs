/*
 * Turns multi-line text into a list of FileListItemViewModel entries, one per non-empty line, and
 * rebuilds the list whenever SourceString changes.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.Email;
using Cirrious.MvvmCross.Plugins.PhoneCall;
using Cirrious.MvvmCross.Plugins.WebBrowser;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Link;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels.Info;

namespace Nortaren.ViewModels.Files
{
	public class FilesListViewModel: BaseViewModel
    {
	    #region Fields

	    private string sourceString;

	    #endregion

        #region Constructors

        public FilesListViewModel()
        {
        }

        public FilesListViewModel(string source)
        {
            this.SourceString = source;
        }

        #endregion

        public string SourceString
		{
            get
            {
                return this.sourceString;
            }
			set
		    {
                // An unchanged value keeps the current Items. Any change replaces Items with a new
                // list, which stays empty for null or whitespace-only text.
                if (value != this.sourceString)
                {
                    this.Items = new List<FileListItemViewModel>();
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        // Both "\n" and "\r\n" line endings are accepted, and empty lines are
                        // dropped. If the item constructor rejects a line, the exception leaves
                        // this setter before sourceString is assigned.
                        var lines = value.Split(new[] { "\n", "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);
                        foreach (var line in lines)
                            (this.Items as List<FileListItemViewModel>).Add(new FileListItemViewModel(line));
                    }

                    this.sourceString = value;
                }
            }
        }

        #region Properties

        public IEnumerable<FileListItemViewModel> Items
        {
            get;
            set;
        }

        #endregion
    }
}
