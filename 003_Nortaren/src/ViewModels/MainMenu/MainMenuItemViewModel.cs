/*
 * Represents one main menu entry with its id, image name, text and selection flag; its
 * NavigationCommand raises MenuItemClick before running the navigation command passed to the
 * constructor.
 */
using System;
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;
using Android.Graphics;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.ViewModels.Menu;

namespace Nortaren.ViewModels.MainMenu
{
    public class MainMenuItemViewModel : BaseViewModel
    {
        private ICommand navigationCommand;
        public event EventHandler MenuItemClick;

        public MainMenuItemViewModel(int id, string image, string text, ICommand navigationCommand)
        {
            Id = id;
            ImageSrcName = image;
            MenuText = text;
            this.navigationCommand = navigationCommand;
        }

        public bool IsSelected { get; set; }

        public int Id { get; set; }

        public string ImageSrcName { get; set; }

        public string MenuText { get; set; }

        public ICommand NavigationCommand
        {
            get
            {
                // A new command is built on each read, and listeners are told of the click before
                // navigation runs; the event passes this entry as sender and null arguments.
                return new MvxCommand(() =>
                {
                    if (MenuItemClick != null)
                        MenuItemClick(this, null);
                    navigationCommand.Execute(null);
                });

            }
            // The setter replaces the wrapped command, and the getter still wraps it with the
            // click event.
            set{navigationCommand = value;}
        }
    }
}
