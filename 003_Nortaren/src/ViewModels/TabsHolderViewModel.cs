/*
 * Hosts a tabbed page built from either a menu item or a menu section. Init copies the title and
 * tab list from MenuListViewModel, then loads one view model per tab through MvvmCross. When a tab
 * has no type or its load throws, it falls back to UnderDevelopmentViewModel. TabSwitchCommand
 * raises TabChange and records the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.ViewModels.Menu;
using Nortaren.Mobile.Core.BL.Contracts;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;

namespace Nortaren.ViewModels
{
    [NortarenMenuIgnore]
    public class TabsHolderViewModel : BasePageViewModel
    {
        public delegate void TabChanged(object sender, TabChangeEventArgs e);
        /// <summary>
        /// Starts with an empty delegate so TabChange can be raised without a null check.
        /// </summary>
        public event TabChanged TabChange = delegate {  }; 

        private readonly List<TabItem> tabs = new List<TabItem>();
        private readonly List<IMvxViewModel> tabViewModels = new List<IMvxViewModel>();

        private bool isFirstStart = true;
        private string title;

        public List<TabItem> Tabs
        {
            get { return tabs; }
        }

        public List<string> TabTitles
        {
            get { return Tabs.Select(x => x.Title).ToList(); }
        }

        public IList<IMvxViewModel> TabViewModels
        {
            get { return tabViewModels; }
        }

        public int SelectedTab { get; set; }

        public string IconUrl { get; set; }

        public override string Title
        {
            get { return title; }
        }

        /// <summary>
        /// A menuItemId of -1 takes the section path, which leaves IconUrl unchanged. The lists are
        /// cleared first so that a repeated Init does not append to the old tabs.
        /// </summary>
        public void Init(int menuItemId, int sectionId = -1)
        {
            tabs.Clear();
            tabViewModels.Clear();

            if (menuItemId != -1)
            {
                var item = MenuListViewModel.Instance.GetMenuListItem(menuItemId);
                title = item.Title;
                tabs.AddRange(item.Tabs);
                SelectedTab = item.StartTabIndex;
                IconUrl = item.IconUrl;
            }
            else
            {
                var item = MenuListViewModel.Instance.GetSection(sectionId);
                title = item.Title;
                tabs.AddRange(item.Tabs);
                SelectedTab = item.StartTabIndex;
            }

            var viewModelLoader = Mvx.Resolve<IMvxViewModelLoader>();
            foreach (var item in tabs)
            {
                // Each tab's NavigatingParams become the bundle passed to its view model.
                var request = new MvxViewModelRequest(item.ViewModelType ?? typeof(UnderDevelopmentViewModel), new MvxBundle(item.NavigatingParams), null, null);

                IMvxViewModel viewModel = null;
                try
                {
                    viewModel = viewModelLoader.LoadViewModel(request, null);
                }
                catch (Exception exception)
                {
                    Console.WriteLine("Error during init ViewModel {0}:{1}", item.ViewModelType.Name, exception);
                    // The fallback load takes no parameters. TabViewModels stays index-aligned
                    // with Tabs because each tab adds one entry.
                    viewModel = viewModelLoader.LoadViewModel(new MvxViewModelRequest(typeof(UnderDevelopmentViewModel), null, null, null), null);
                }

                ((BaseViewModel)viewModel).MenuIconUrl = IconUrl;

                tabViewModels.Add(viewModel);
            }
        }

        public ICommand TabSwitchCommand
        {
            get
            {
                // A new command is created on each read, but isFirstStart lives on the view model,
                // so the first-call rule holds across instances. Negative indexes are ignored, and
                // so is re-selecting the current tab, except on the first call. Example: with
                // SelectedTab 2, a first call with 2 fires; a later call with 2 does not.
                return new MvxCommand<int>(index =>
                    {
                        if (index >= 0)
                        {
                            if (index != SelectedTab || isFirstStart)
                            {
                                isFirstStart = false;
                                // The event fires before SelectedTab is updated, so handlers still
                                // see the previous index there.
                                TabChange(this, new TabChangeEventArgs(index));
                                SelectedTab = index;
                            }
                        }
                    });
            }
        }
    }

    public class TabChangeEventArgs : EventArgs
    {
        public TabChangeEventArgs(int index)
        {
            TabId = index;
        }

        public int TabId { get; set; }
    }
}
