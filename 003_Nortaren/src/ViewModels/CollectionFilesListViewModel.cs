/*
 * Lists the files attached to a collection's items. UpdateData reads every item, joins their Urls
 * values and lets FilesListViewModel parse them. Only document, presentation, spreadsheet and MP4
 * link types are kept. PrepareDeleting and FinishDeleting switch the deleting mode on the page and
 * on every listed file together. Init must set CollectionName before UpdateData runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Link;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.Files;

namespace Nortaren.ViewModels
{
    public class CollectionFilesListViewModel : BasePageViewModel
    {
        public string CollectionName { get; private set; }

        public IList<FileListItemViewModel> Files { get; private set; }

        public bool IsEmptyVisible
        {
            get { return Files == null || !Files.Any(); }
        }

        /// <summary>
        /// Parsed links whose type is not in this set are dropped from Files.
        /// </summary>
        private static readonly HashSet<LinkType> acceptableLinkTypes = new HashSet<LinkType> {
            LinkType.FileDoc,
            LinkType.FileDocx,
            LinkType.FilePdf,
            LinkType.FilePpt,
            LinkType.FilePptx,
            LinkType.FileXls,
            LinkType.FileXlsx,
            LinkType.FileMp4
        };

        public bool IsDeleting { get; set; }

        void PrepareDeletingCommandAction()
        {
            IsDeleting = true;
            RaisePropertyChanged(() => IsDeleting);
            // Files is null until UpdateData has run, so this needs a prior update. Setting the
            // flag on every item switches each row into deleting mode.
            foreach (var file in this.Files)
            {
                file.IsDeleting = true;
            }
        }

        void FinishDeletingCommandAction()
        {
            IsDeleting = false;
            RaisePropertyChanged(() => IsDeleting);
            foreach (var file in this.Files)
            {
                file.IsDeleting = false;
            }

        }

        /// <summary>
        /// A new command object is created on every read.
        /// </summary>
        public ICommand PrepareDeleting { get { return new MvxCommand(PrepareDeletingCommandAction); } }
        public ICommand FinishDeleting { get { return new MvxCommand(FinishDeletingCommandAction); } }

        public void Init(string collectionName)
        {
            this.CollectionName = collectionName;
        }

        public override void UpdateData()
        {
            FillFilesList();
        }

        private void FillFilesList()
        {
            var items = DataManager.GetItems(CollectionName);
            // Each Urls value gets a newline in front, so items holding "a" and "b" produce
            // "\na\nb". Items without Urls are skipped.
            string urls = "";
            foreach (var item in items)
            {
                string url;
                if (item.TryGetValue("Urls", out url))
                    urls += "\n" + url;
            }

            // Files is replaced with a new filtered list on each update.
            Files = new FilesListViewModel(urls).Items.Where(x => acceptableLinkTypes.Contains(x.Type)).ToList();

            RaisePropertyChanged(() => IsEmptyVisible);
            RaisePropertyChanged(() => Files);
        }
    }
}
