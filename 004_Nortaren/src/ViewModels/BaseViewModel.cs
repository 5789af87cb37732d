/*
 * Common base for the app's view models. It exposes the shared localized strings, a command that
 * opens the event agenda, fixed interface colours, the accent colour read from conference data,
 * and pressed-state text colour lists built from these colours. It also offers thin wrappers over
 * the message and network-activity services registered at start-up. Every colour and colour list
 * is rebuilt on each read, so bindings always see current data.
 */
using System.Linq;
using Android.Content.Res;
using Cirrious.MvvmCross.Commands;
using Cirrious.MvvmCross.ExtensionMethods;
using Cirrious.MvvmCross.Interfaces.ServiceProvider;
using Cirrious.MvvmCross.ViewModels;
using Nortaren.ApplicationObjects;
using Nortaren.Localization;
using Nortaren.Mobile.Core.BL.Managers;
using Nortaren.Mobile.Core.DAL;
using Android.Graphics;

namespace Nortaren.ViewModels
{
    public abstract class BaseViewModel
        : MvxViewModel, IMvxServiceConsumer
    {
        /// <summary>
        /// Always the single LocalizationStrings instance, so a language change made anywhere shows
        /// through every view model.
        /// </summary>
        public LocalizationStrings LocalizationStrings
        {
            get
            {
                return LocalizationStrings.Instance;
            }
        }

        /// <summary>
        /// Derived classes override this to supply their own title.
        /// </summary>
        public virtual string Title { get { return ""; } }

        public MvxRelayCommand GoProgram
        {
            get
            {
                // A new command object is created on every read. The anonymous object becomes the
                // navigation parameters of EventsListPageViewModel: one main source name and three
                // related source names.
                return new MvxRelayCommand(
                    () =>
                    RequestNavigate<Nortaren.ViewModels.Program.EventsListPageViewModel>(
                        new
                        {
                            source = "Events",
                            sourceRelated = "Areas",
                            sourceRelated2 = "Participants",
                            sourceRelated3 = "EventTags"
                        }));
            }
        }

        public Color ConferenceColor
        {
            get
            {
                // Queried on every read of the property, with no caching, so a conference update
                // is picked up; only the Value field of the first result is used.
                var accentColorItems = Nortaren.Mobile.Core.DAL.DataManager.GetItemsWhere("Parameter", "AccentColor", "Metadata");
                string colorString;
                if (accentColorItems != null && accentColorItems.Count() != 0)
                {
                    colorString = accentColorItems.FirstOrDefault().Fields["Value"].Value.ToString();
                }
                else
                {
                    // Fallback grey, used when the query returns null or no items.
                    colorString = ApplicationConstants.DefaultAccentColor;
                }

                // Color.ParseColor needs a leading #, so a stored FF8800 becomes #FF8800, while
                // #FF8800 is left as it is.
                if (colorString[0] != '#')
                {
                    colorString = "#" + colorString;
                }

                Color color = Color.ParseColor(colorString);
                return color;
            }
        }

        public Color White
        {
            get { return Color.ParseColor("#FFFFFF"); }
        }

        public Color DarkWhite
        {
            get { return Color.ParseColor("#F7F7F7"); }
        }

        public Color DarkGrayTextColor
        {
            get { return Color.ParseColor("#2C2C2C"); }
        }

        public Color LightGrayTextColor
        {
            get { return Color.ParseColor("#AAAAAA"); }
        }

        public Color GrayTextColor
        {
            get { return Color.ParseColor("#666666"); }
        }

        public ColorStateList ConferenceOrWhiteSelectorTextColor
        {
            get
            {
                // Order matters: Android picks the first matching state set, and the empty set
                // matches every state, so the pressed entry must come first. Here pressed text is
                // White and every other state uses ConferenceColor.
                int[][] states = new int[][] {
               new int[]{ Android.Resource.Attribute.StatePressed},
               new int[] { }
            };
                ColorStateList myList = new ColorStateList(states, new int[]{
               White, 
               ConferenceColor
            });
                return myList;
            }
        }

        public ColorStateList GrayOrWhiteSelectorTextColor
        {
            get
            {
                // Same pattern: White when pressed, GrayTextColor otherwise.
                int[][] states = new int[][] {
               new int[]{ Android.Resource.Attribute.StatePressed},
               new int[] { }
            };
                ColorStateList myList = new ColorStateList(states, new int[]{
               White, 
               GrayTextColor
            });
                return myList;
            }
        }

        public ColorStateList GrayOrConferenceSelectorTextColor
        {
            get
            {
                // ConferenceColor when pressed, GrayTextColor otherwise.
                int[][] states = new int[][] {
               new int[]{ Android.Resource.Attribute.StatePressed},
               new int[] { }
            };
                ColorStateList myList = new ColorStateList(states, new int[]{
               ConferenceColor, 
               GrayTextColor
            });
                return myList;
            }
        }

        public ColorStateList GrayOrLightGraySelectorTextColor
        {
            get
            {
                int[][] states = new int[][] {
               new int[]{ Android.Resource.Attribute.StatePressed},
               new int[] { }
            };
                ColorStateList myList = new ColorStateList(states, new int[]{
               LightGrayTextColor, 
               GrayTextColor
            });
                return myList;
            }
        }

        public ColorStateList DarkOrLightGraySelectorTextColor
        {
            get
            {
                // This list and GrayOrLightGraySelectorTextColor both use LightGrayTextColor when
                // pressed; they differ only in the colour used when not pressed.
                int[][] states = new int[][] {
               new int[]{ Android.Resource.Attribute.StatePressed},
               new int[] { }
            };
                ColorStateList myList = new ColorStateList(states, new int[]{
               LightGrayTextColor, 
               DarkGrayTextColor
            });
                return myList;
            }
        }

        /// <summary>
        /// Resolves IMessageReporter on every call; NortarenApp registers one
        /// ErrorApplicationObject under it.
        /// </summary>
        public void ReportError(string error)
        {
            this.GetService<IMessageReporter>().ReportError(error);
        }

        public void ShowMessage(string message)
        {
            this.GetService<IMessageReporter>().ShowMessage(message);
        }

        /// <summary>
        /// Uses the ShowMessage overload that takes a callback, which is handed a bool.
        /// </summary>
        public void ShowPrompt(string message, System.Action<bool> callback)
        {
            this.GetService<IMessageReporter>().ShowMessage(message, callback);
        }

        /// <summary>
        /// Forwards to the IInternetActivityReporter registered at start-up, the same object that
        /// is exposed as IInternetActivityService.
        /// </summary>
        public void AddInternetActivity()
        {
            this.GetService<IInternetActivityReporter>().AddInternetActivity();
        }

        public void RemoveInternetActivity()
        {
            this.GetService<IInternetActivityReporter>().RemoveInternetActivity();
        }

        /// <summary>
        /// Empty hook. BasePageViewModel calls it after a successful update of the current
        /// conference, so overrides can reload their data.
        /// </summary>
        public virtual void UpdateData()
        {
        }

        ~BaseViewModel()
        {
            string className = this.ToString();
            if (className.Contains("Page"))
            {
            }
        }
    }
}
