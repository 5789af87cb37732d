/*
This exists to ensure there's some code that is not removed by the Linker
*/

using Android.Widget;
using Android.Views;
using System.Windows.Input;
using System.ComponentModel;
using System;
using System.Collections.Specialized;
using Nortaren.ViewModels;
using Nortaren.Mobile.Droid.Controls;
using Cirrious.CrossCore.IoC;

namespace Nortaren.Mobile.Droid
{
	/// <summary>
	/// Each Include overload touches members of one type by subscribing to its events and reading
	/// or writing its properties, so those members stay referenced in code.
	/// </summary>
	public class LinkerPleaseInclude
	{

		public void Include(Button button)
		{
			// References Button.Click and both accessors of Text.
			button.Click += (s, e) => {
				button.Text = button.Text + "";
			};
		}
		
		public void Include(CheckBox checkBox)
		{
			// References CheckedChange and both accessors of Checked; the CompoundButton overload
			// below does the same on the base type.
			checkBox.CheckedChange += delegate(object sender, CompoundButton.CheckedChangeEventArgs args)
			{   
				checkBox.Checked = !checkBox.Checked;
			};
		}
		
		public void Include(View view)
		{
			view.Click += (s, e) => {
				view.ContentDescription = view.ContentDescription + "";
			};
		}

		public void Include(TextView text)
		{
			// References TextChanged and the Text and Hint accessors; Hint is read and written
			// outside the handler.
			text.TextChanged += delegate(object sender, Android.Text.TextChangedEventArgs args)
			{
				text.Text = text.Text + "";
			};
			text.Hint = text.Hint + "";
		}
		
		public void Include(CompoundButton cb)
		{
			cb.CheckedChange += delegate(object sender, CompoundButton.CheckedChangeEventArgs args)
			{   
				cb.Checked = !cb.Checked;
			};
		}
		
		public void Include(SeekBar sb)
		{
			sb.ProgressChanged += delegate(object sender, SeekBar.ProgressChangedEventArgs args)
			{   
				sb.Progress = sb.Progress + 1;
			};
		}
		
		public void Include(INotifyCollectionChanged changed)
		{
			changed.CollectionChanged += (s, e) => {
				// Reads all five event-args properties so that each of their getters is
				// referenced.
				var test = string.Format("{0}{1}{2}{3}{4}", e.Action, e.NewItems, e.NewStartingIndex, e.OldItems, e.OldStartingIndex);
			};
		}
		
		public void Include(ICommand command)
		{
			// References CanExecuteChanged, CanExecute and Execute together.
			command.CanExecuteChanged += (s, e) => {
				if (command.CanExecute(null))
					command.Execute(null);
			};
		}

		public void Include(BaseViewModel viewModel)
		{
			// Only the getters of the two accent-color properties are referenced.
			var b = viewModel.ConferenceOtherAccentColor;
			b = viewModel.ConferenceAccentColor;
		}

		public void Include(IsLikedImage isLikedImage)
		{
			isLikedImage.FavoriteImage = true;
		}

		public void Include(MvxPropertyInjector injector)
		{
			// References the parameterless constructor; the instance passed in is never used.
			injector = new MvxPropertyInjector ();
		}
	}
}
