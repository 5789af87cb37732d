/*
 * Common base for the app's MvvmCross view models. It keeps the navigation parameters, exposes
 * localized strings, theme colors and pressed/default color state lists for binding, and wraps the
 * message, share, email and internet-activity services resolved from the Mvx container. Conference
 * colors come from "Parameter" items of "Metadata" fetched through DataManager, are given a
 * leading '#' when it is missing and are parsed into Android colors on each property read. A busy
 * counter, raised by AddInternetActivity and lowered by RemoveInternetActivity, drives IsNotBusy.
 * OpenUrl sends application links, web links and mailto links to their handlers.
 */
namespace Nortaren.ViewModels
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using Android.Content.Res;
	using Android.Graphics;
	using Cirrious.CrossCore;
	using Cirrious.CrossCore.Core;
	using Cirrious.MvvmCross.Plugins.Email;
	using Cirrious.MvvmCross.ViewModels;
	using Nortaren.ApplicationObjects;
	using Nortaren.ViewModels.Helpers;
	using Nortaren.Localization;
	
	public abstract class BaseViewModel : MvxViewModel
	{
		public const string ClearBackstackKey = "ClearBackstack";
		/// <summary>
		/// Shared bundle with a single entry, ClearBackstackKey set to bool.TrueString, for
		/// navigation calls to pass as presentation data.
		/// </summary>
		public static MvxBundle ClearBackstackPresentationBundle = new MvxBundle (new Dictionary<string, string> { { ClearBackstackKey, bool.TrueString } });
		/// <summary>
		/// Lazy defers the container lookup to the first Value access instead of running it during
		/// static initialization of the type.
		/// </summary>
		protected static readonly Lazy<IMvxMainThreadDispatcher> ThreadDispatcher = new Lazy<IMvxMainThreadDispatcher>(Mvx.Resolve<IMvxMainThreadDispatcher>);
		/// <summary>
		/// Static, so one lock is shared by every view model; it guards the per-instance
		/// busyCounter updates.
		/// </summary>
		private static object syncRoot = new object();
		private static string staticAccentColor = null;
		private static string staticDatesColor = null;
		
		[Obsolete ("Use ThreadDispatcher static field instead.")]
		public IMvxMainThreadDispatcher UiThreadDispatcher {
			get { 
				return ThreadDispatcher.Value; }
		}

		protected override void InitFromBundle (IMvxBundle parameters)
		{
			// The raw navigation parameters are kept in initParams so subclasses can read them by
			// key after initialization.
			initParams = parameters.Data;
			base.InitFromBundle (parameters);
		}
		
		protected IDictionary<string,string> initParams;
		
		public LocalizationStrings LocalizationStrings {
			get {
				return LocalizationStrings.Instance;
			}
		}
			    
		public virtual string Title {
			get { return ""; }
		}
		
		string menuIconUrl;

		public string MenuIconUrl {
			get {
				return menuIconUrl;
			}
			set {
				menuIconUrl = value;
				RaisePropertyChanged (() => MenuIconUrl);
			}
		}

		/// <summary>
		/// Each read builds a new command that opens the events list, passing "Events" as the
		/// collection name and three further collection names as parameters.
		/// </summary>
		public MvxCommand GoProgram {
			get {
				return new MvxCommand (() => ShowViewModel<ViewModels.Program.EventsListPageViewModel>(new {
					collectionName = "Events",
					param2 = "Areas",
					param3 = "Participants",
					param4 = "EventTags"
				}));
			}
		}
			
		private int busyCounter;
		/// <summary>
		/// True only while every AddInternetActivity on this instance has been matched by a
		/// RemoveInternetActivity.
		/// </summary>
		public bool IsNotBusy {
			get{
				return busyCounter == 0;
			}
		}
		
		public Color BadgeConferenceAccentColor {
			get {
				var badgeColor = ConferenceAccentColor;
				// Alpha 78 of 255 (about 31% opacity) keeps the accent's RGB; Color is a struct,
				// so ConferenceAccentColor itself is unchanged.
				badgeColor.A = 78;
				return badgeColor;
			}
		}
	
		public Android.Graphics.Color ConferenceAccentColor {
			get{
				// Parsed on every read, so each access queries DataManager again through
				// StaticAccentColor.
				return Android.Graphics.Color.ParseColor(StaticAccentColor);
				}
		}

		public Android.Graphics.Color ConferenceSelectorColor {
			get{
				return Android.Graphics.Color.ParseColor("#434343");
				}
		}

		public Android.Graphics.Color MenuAccentColor {
			get{
				return Android.Graphics.Color.ParseColor(SataticMenuAccentColor);
				}
		}

		public Android.Graphics.Color ConferenceDatesColor {
			get{
				return Android.Graphics.Color.ParseColor(StaticDatesColor);
			}
		}

		public Android.Graphics.Color ConferenceTitlesColor {
			get{
				return Android.Graphics.Color.ParseColor(StaticTitlesColor);
			}
		}

		public Android.Graphics.Color ConferenceHeadersColor {
			get{
				return Android.Graphics.Color.ParseColor(StaticHeaderColor);
			}
		}

		public Android.Graphics.Color ConferenceOtherAccentColor {
			get{
				return Android.Graphics.Color.ParseColor(StaticOtherAccentColor);
			}
		}

		public Android.Graphics.Color White {
			get{
				return Android.Graphics.Color.ParseColor ("#FFFFFF");
			}
		}

		public Android.Graphics.Color DarkWhite {
			get{
				return Android.Graphics.Color.ParseColor ("#F7F7F7");
			}
		}

		public Android.Graphics.Color DarkGrayTextColor {
			get{
				return Android.Graphics.Color.ParseColor ("#2C2C2C");
			}
		}

		public Android.Graphics.Color LightGrayTextColor {
			get{
				return Android.Graphics.Color.ParseColor ("#AAAAAA");
			}
		}

		public Android.Graphics.Color GrayTextColor {
			get{
				return Android.Graphics.Color.ParseColor ("#666666");
			}
		}

		public Android.Content.Res.ColorStateList ConferenceOrWhiteSelectorTextColor {
            get {
				// States are matched in order, so the pressed entry must come first; the empty
				// array matches any state and acts as the default.
				int[][] states = new int[][] {
					new int[] { Android.Resource.Attribute.StatePressed }, // pressed
					new int[] { }                  // default
				};

				// Each Color converts implicitly to its ARGB int; colors[i] pairs with states[i].
				int[] colors = new int[] {
					White, //when pressed
					ConferenceAccentColor              // when not pressed
				};

				return new ColorStateList (states, colors);
            }
		}

		public Android.Content.Res.ColorStateList TitlesOrWhiteSelectorTextColor {
            get {
				int[][] states = new int[][] {
					new int[] { Android.Resource.Attribute.StatePressed }, // pressed
					new int[] { }                  // default
				};

				int[] colors = new int[] {
					White, //when pressed
					ConferenceTitlesColor              // when not pressed
				};

				return new ColorStateList (states, colors);
            }
		}

		public Android.Content.Res.ColorStateList GrayOrWhiteSelectorTextColor {
            get {
				int[][] states = new int[][] {
					new int[] { Android.Resource.Attribute.StatePressed }, // pressed
					new int[] { }                  // default
				};

				int[] colors = new int[] {
					White, //when pressed
					GrayTextColor              // when not pressed
				};

				return new ColorStateList (states, colors);
            }
		}

		public Android.Content.Res.ColorStateList GrayOrConferenceSelectorTextColor{
            get {
				int[][] states = new int[][] {
					new int[] { Android.Resource.Attribute.StatePressed }, // pressed
					new int[] { }                  // default
				};

				int[] colors = new int[] {
					ConferenceAccentColor, //when pressed
					GrayTextColor              // when not pressed
				};

				return new ColorStateList (states, colors);
            }
		}

		public Android.Content.Res.ColorStateList GrayOrLightGraySelectorTextColor{
            get {
				int[][] states = new int[][] {
					new int[] { Android.Resource.Attribute.StatePressed }, // pressed
					new int[] { }                  // default
				};

				int[] colors = new int[] {
					LightGrayTextColor, //when pressed
					GrayTextColor              // when not pressed
				};

				return new ColorStateList (states, colors);
            }
		}

		public Android.Content.Res.ColorStateList DarkOrLightGraySelectorTextColor{
            get {
				int[][] states = new int[][] {
					new int[] { Android.Resource.Attribute.StatePressed }, // pressed
					new int[] { }                  // default
				};

				int[] colors = new int[] {
					LightGrayTextColor, //when pressed
					DarkGrayTextColor              // when not pressed
				};

				return new ColorStateList (states, colors);
            }
		}

		/// <summary>
		/// Uses the Value of the first "AccentColor" parameter, or
		/// ApplicationConstants.DefaultAccentColor when there is none. A stored "FF8800" is
		/// returned as "#FF8800".
		/// </summary>
		public static string StaticAccentColor {
			get {
					if (staticAccentColor != null) {
						return staticAccentColor;
					}
					var colorParameters = Nortaren.Mobile.Core.DAL.DataManager.GetItemsWhere("Parameter", "AccentColor", "Metadata");
					var isOk = colorParameters.Count() > 0;
					string ret = "";
					if (isOk)
						ret = (string)colorParameters.First().Fields["Value"].Value;
					else
				 		ret = ApplicationConstants.DefaultAccentColor;
						// The '#' check runs after either branch, so both the stored and the
						// default value are normalized.
						if (ret [0] != '#')
							ret = string.Format ("#{0}", ret);

					return ret;
			}
		}

		/// <summary>
		/// Falls back to StaticAccentColor when there is no "MenuAccentColor" parameter; otherwise
		/// it runs the query a second time to read the first match.
		/// </summary>
		public static string SataticMenuAccentColor {
			get {
				if (staticAccentColor != null) {
					return staticAccentColor;
				}
				string ret = string.Empty;
			
				if (!Nortaren.Mobile.Core.DAL.DataManager.GetItemsWhere ("Parameter", "MenuAccentColor", "Metadata").Any ()) {
					ret = StaticAccentColor;
				} else {
					ret = (string)Nortaren.Mobile.Core.DAL.DataManager.GetItemsWhere ("Parameter", "MenuAccentColor", "Metadata").First ().Fields ["Value"].Value;
				}

				if (ret [0] != '#')
					ret = string.Format ("#{0}", ret);

				return ret;
			}
		}
	
		/// <summary>
		/// Uses the first "DatesColor" parameter, and the accent color when the query returns null
		/// or no items.
		/// </summary>
		public static string StaticDatesColor {
			get {
				if (staticDatesColor != null) {
					return staticDatesColor;
				}
				if(Nortaren.Mobile.Core.DAL.DataManager.GetItemsWhere ("Parameter", "DatesColor", "Metadata")!= null){
				var colorParameters = Nortaren.Mobile.Core.DAL.DataManager.GetItemsWhere ("Parameter", "DatesColor", "Metadata");
				
				var isOk = colorParameters.Count() > 0;
				string ret = "";
				if (isOk)
					ret = (string)colorParameters.First ().Fields ["Value"].Value;
				else
					ret = StaticAccentColor;
				if (ret [0] != '#')
					ret = string.Format ("#{0}", ret);
				
					return ret;

				} else {
					return StaticAccentColor;
				}
			}
		}
	
		/// <summary>
		/// Takes the first "TitlesColor" parameter's Value, or the accent color when there is none,
		/// normalized with '#' like the other colors.
		/// </summary>
		public static string StaticTitlesColor {
			get {
					if (staticDatesColor != null) {
						return staticDatesColor;
					}
					if(Nortaren.Mobile.Core.DAL.DataManager.GetItemsWhere ("Parameter", "DatesColor", "Metadata")!= null){
					var colorParameters = Nortaren.Mobile.Core.DAL.DataManager.GetItemsWhere ("Parameter", "TitlesColor", "Metadata");
					
					var isOk = colorParameters.Count() > 0;
					string ret = "";
					if (isOk)
						ret = (string)colorParameters.First ().Fields ["Value"].Value;
					else
						ret = StaticAccentColor;
						if (ret [0] != '#')
							ret = string.Format ("#{0}", ret);
					
						return ret;

					} else {
						return StaticAccentColor;
					}
			}
		}
		/// <summary>
		/// Always black, so ConferenceHeadersColor never depends on conference data.
		/// </summary>
		public static string StaticHeaderColor{
			get{
				return "#000000";
			}
		}

		/// <summary>
		/// Takes the first "OtherAccentColor" parameter's Value, falling back to the accent color
		/// when there is none.
		/// </summary>
		public static string StaticOtherAccentColor {
			get {
					if (staticDatesColor != null) {
						return staticDatesColor;
					}
					if(Nortaren.Mobile.Core.DAL.DataManager.GetItemsWhere ("Parameter", "DatesColor", "Metadata")!= null){
					var colorParameters = Nortaren.Mobile.Core.DAL.DataManager.GetItemsWhere ("Parameter", "OtherAccentColor", "Metadata");
					
					var isOk = colorParameters.Count() > 0;
					string ret = "";
					if (isOk)
						ret = (string)colorParameters.First ().Fields ["Value"].Value;
					else
						ret = StaticAccentColor;
						if (ret [0] != '#')
							ret = string.Format ("#{0}", ret);
					
						return ret;

					} else {
						return StaticAccentColor;
					}
			}
		}


		/// <summary>
		/// Non-generic navigation for callers that only know the target type at run time; it
		/// returns ShowViewModel's result.
		/// </summary>
		public bool NavigateTo (Type viewModelType, object navigationParameters)
		{
			return ShowViewModel (viewModelType, navigationParameters);
		}

		public void ReportError(string error){
			Mvx.Resolve<IMessageReporter>().ReportError(error);
		}
		
		public void ReportError(string title, string error){
			Mvx.Resolve<IMessageReporter>().ReportError(title, error);
		}
		
		public void Share(string subject, string text, string link){
			Mvx.Resolve<IShareReporter>().ShowShare(subject, text, link, ShareEndpoint.All);
		}
		
		public void ShowMessage(string message){
			Mvx.Resolve<IMessageReporter>().ShowMessage(message);
		}
		
		/// <summary>
		/// Routes to the reporter's ShowMessage overload that takes the callback.
		/// </summary>
		public void ShowPrompt(string message, Action<bool> callback){
			Mvx.Resolve<IMessageReporter>().ShowMessage(message, callback);
		}
		
		public void AddInternetActivity(){
			// Only the counter change is locked; the change notification and the reporter call run
			// outside the lock.
			lock(syncRoot){
				busyCounter++;
			}
			this.RaisePropertyChanged(()=>IsNotBusy);
			Mvx.Resolve<IInternetActivityReporter>().AddInternetActivity();
		}
		
		/// <summary>
		/// Exposes OpenUrl as a delegate so views can bind a link handler.
		/// </summary>
		public Func<string, bool> GoItemOrUrl {
			get {
				return (url) => OpenUrl (url);
			}
		}
		
		/// <summary>
		/// Checks run in order: application URLs first, then http/https, then mailto. It returns
		/// false when none match, leaving the link to the caller.
		/// </summary>
		public bool OpenUrl(string url){
			if (ApplicationUriHelper.OpenApplicationUrl (url))
				return true;
			string[] urlParts = url.Split('/');
			if (urlParts [0] == "http:" || urlParts [0] == "https:") {
				ShowViewModel<ViewModels.LocalWebBrowserViewModel> (new {url = url });
				return true;
			}
			else if (url.StartsWith ("mailto:")) {
				// The Email plugin is loaded first so that IMvxComposeEmailTask can be resolved.
				Cirrious.MvvmCross.Plugins.Email.PluginLoader.Instance.EnsureLoaded();
				var emailer = Mvx.Resolve<IMvxComposeEmailTask> ();
	    		try{
				emailer.ComposeEmail (
				         url.Replace("mailto:",""), null, "", string.Format (LocalizationStrings.FileListItemViewModelSendText, LocalizationStrings.ApplicationTitle), 
				         false);
	    		}catch(Exception){
	    			this.ShowMessage ( LocalizationStrings.EmailError);
	    		}

				return true;
			} else {
				return false;
			}
		}

		public void RemoveInternetActivity(){
			Mvx.Resolve<IInternetActivityReporter>().RemoveInternetActivity();
			lock(syncRoot){
				// The guard stops the count going below zero when removals outnumber additions, so
				// IsNotBusy stays true.
				if (busyCounter > 0) {
					busyCounter--;
				}
			}
			this.RaisePropertyChanged(()=>IsNotBusy);
		}
		
		/// <summary>
		/// Called by BasePageViewModel when its conference finishes updating; subclasses override
		/// it to reload, and it does nothing here.
		/// </summary>
		public virtual void UpdateData(){}

		public virtual void Clear ()
		{
		}

		~BaseViewModel ()
		{
		}
	}
}
