/*
 * Builds FileListItemViewModel items from a multi-line string, one item per non-empty line split
 * on "\n" or "\r\n". Each change of SourceString replaces Items with a new list, which stays empty
 * for null or whitespace input. A malformed line makes the item constructor throw, and the
 * exception escapes before sourceString is stored.
 */
using System;
using System.Collections.Generic;

namespace Nortaren.ViewModels.Files
{
    public class FilesListViewModel : BaseViewModel
    {
        private string sourceString;

        #region Costructors

        public FilesListViewModel()
        {
        }

        public FilesListViewModel(string source)
        {
            SourceString = source;
        }

        #endregion

        #region Properties

        public string SourceString
        {
            get { return sourceString; }
            set
            {
                if (value != sourceString)
                {
                    this.Items = new List<FileListItemViewModel>();

                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        foreach (string fileSource in value.Split(new []{"\n", "\r\n"}, StringSplitOptions.RemoveEmptyEntries))
                        {
                            (Items as List<FileListItemViewModel>).Add(new FileListItemViewModel(fileSource));
                        }
                    }

                    sourceString = value;
                }
            } 
        }

        public IEnumerable<FileListItemViewModel> Items { get; set; }

        #endregion

    }
}
