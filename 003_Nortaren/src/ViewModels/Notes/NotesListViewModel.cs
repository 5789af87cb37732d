/*
 * Lists stored notes newest first and wraps each one in a NoteViewModel, and also offers note
 * creation, a bulk delete mode and a digest export. Child view models call RequestUpdate before
 * they open the editor, which sets a flag; UpdateDataIfRequested reads that flag once and reloads.
 * Delete mode is a single flag that is copied to every item both when it is toggled and whenever
 * the items are rebuilt. The export builds an HTML digest and a plain-text digest from the current
 * items and passes both to NotesDigestViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows.Input;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Nortaren.ViewModels.Program.EventProfile;
using Nortaren.ViewModels.Catalog;

namespace Nortaren.ViewModels.Notes
{
    public class NotesListViewModel : BaseFlatListPageViewModel<NoteViewModel>
    {
        private bool isUpdateRequested;

        public NotesListViewModel()
        {
            CreateNoteCommand = new MvxCommand(OnCreateNote);
        }

        public static string StaticTitle { get { return Localization.LocalizationStrings.Instance.NotesListPageViewModelStaticTitle; } }

        public ICommand ExportDigestCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // Does nothing when the list is empty.
                    if (!IsEmptyVisible)
                    {
                        ShowViewModel<NotesDigestViewModel>(
                            new
                            {
                                htmlText = HtmlDigest,
                                plainText = PlainTextDigest
                            });
                    }
                });
            }
        }

        public ICommand CreateNoteCommand { get; private set; }

        public bool IsDeleting { get; set; }

        public ICommand PrepareDeleting
        {
            get
            {
                return new MvxCommand(() =>
                {
                    IsDeleting = true;
                    RaisePropertyChanged(() => IsDeleting);

                    // Only items that already exist are updated here; CreateItemViewModels copies
                    // the flag onto items built later.
                    foreach (var note in ItemsViewModel.Items)
                    {
                        note.IsDeleting = true;
                    }
                });
            }
        }

        public ICommand FinishDeleting
        {
            get
            {
                return new MvxCommand(() =>
                {
                    IsDeleting = false;
                    RaisePropertyChanged(() => IsDeleting);

                    foreach (var note in ItemsViewModel.Items)
                    {
                        note.IsDeleting = false;
                    }
                });
            }
        }

        public void Init()
        {
            // Points the base list at the "Notes" collection and its tag settings, then loads the
            // items.
            Init("Notes", "NotesTagSettings");
            UpdateData();
        }

        private string HtmlDigest
        {
            get
            {
                var sb = new StringBuilder();

                // Each note becomes a div with its header and subtitle, and its text is
                // HTML-encoded so that markup characters appear as plain text.
                foreach (var note in ItemsViewModel.Items)
                {
                    sb.AppendLine("<!-- Note -->");
                    sb.AppendLine("<div class=\"Note\">");
                    sb.AppendFormat("<h2 class=\"NoteHeader\">{0}</h2>", note.Header);
                    sb.AppendFormat("<p class=\"NoteDate\">{0}</p>", note.Subtitle);
                    sb.AppendLine("<p class=\"NoteText\">");
                    sb.AppendLine(HttpUtility.HtmlEncode(note.Text));
                    sb.AppendLine("</p>");
                    sb.AppendLine("</div>");
                }

                return sb.ToString();
            }
        }

        private string PlainTextDigest
        {
            get
            {
                var sb = new StringBuilder();
                // Each note is written as header, subtitle, a blank line, the text, a line of 30
                // dashes and a blank line.
                var separator = new string('-', 30);

                foreach (var note in ItemsViewModel.Items)
                {
                    sb.AppendLine(note.Header);
                    sb.AppendLine(note.Subtitle);
                    sb.AppendFormat("\n{0}\n{1}\n\n", note.Text, separator);
                }

                return sb.ToString();
            }
        }

        public void OnCreateNote()
        {
            // To update notes list in list view after creating new note
            RequestUpdate();

            // A new note gets a fresh GUID as its collection name and id 0, so it is a note of its
            // own and not tied to an existing item.
            ShowViewModel<NoteViewModel>(new
            {
                linkedItemCollectionName = Guid.NewGuid().ToString(),
                linkedItemId = 0,
                noteType = NoteType.Note
            });
        }

        public void RequestUpdate()
        {
            isUpdateRequested = true;
        }

        public void UpdateDataIfRequested()
        {
            // The flag is cleared before reloading, so each request triggers at most one reload.
            bool isUpdateRequestedCopy = isUpdateRequested;
            isUpdateRequested = false;

            if (isUpdateRequestedCopy)
            {
                UpdateData();
            }
        }

        protected override IEnumerable<BusinessEntityBase> GetItems()
        {
            // Sorted by ModifyDate, newest first. Plain notes are always kept, and a linked note
            // is kept only if DataManager still finds its item, which costs one lookup per linked
            // note. The query is deferred and runs when it is enumerated.
            var items = DataManager.GetNotes().OrderByDescending(n => (DateTime)n.Fields["ModifyDate"].Value)
                .Where(x => x.GetValue<NoteType>("LinkedItemType") == NoteType.Note ||
                            DataManager.GetItem(x.GetValue<long>("LinkedItemId"), x.GetValue<string>("LinkedItemCollectionName")) != null);            

            return items;
        }

        protected override IEnumerable<NoteViewModel> CreateItemViewModels(IEnumerable<BusinessEntityBase> items)
        {
            // Materialized so that the emptiness check, the flag loop and the returned sequence
            // all use the same instances; a deferred Select would build new view models on each
            // enumeration.
            var notes = items.Select(note => new NoteViewModel(note, this)).ToList();

            // Delete mode is turned off once no notes are left.
            if (!notes.Any())
            {
                IsDeleting = false;
                RaisePropertyChanged(() => IsDeleting);
            }

            foreach (var note in notes)
            {
                note.IsDeleting = IsDeleting;
            }

            return notes;
        }
    }
}
