namespace Nortaren.Mobile.Droid.Controls
{
	using System;
	
	
	/// <summary>
	/// A Target Binding that sets the Text property of a <![CDATA[ <see cref="Android.Widget.EditText"/>]]> and reports its value when the control loses focus
	/// </summary>
	public class MvxEditTextFocusChangeTextSpecialTargetBinding : Cirrious.MvvmCross.Binding.Droid.Target.MvxAndroidTargetBinding
	{
		/// <summary>
		/// Indicates whether intial subscribing to events has been completed
		/// </summary>
		private bool _subscribed;
		/// <summary>
		/// Constructs the target binding for the defined <![CDATA[ <see cref="Android.Widget.EditText"/>]]> control
		/// </summary>
		/// <param name="view">The <![CDATA[ <see cref="Android.Widget.EditText"/>]]> control to which this target binding refers</param>
		public MvxEditTextFocusChangeTextSpecialTargetBinding(Android.Widget.EditText view) : 
				base(view)
		{
			this.SubscribeToEvents();
		}
		/// <summary>
		/// Not used - we use a specific target type for this action
		/// </summary>
		/// <param name="target"></param>
		/// <param name="value"></param>
		protected override void SetValueImpl(object target, object value)
		{
		}
		/// <summary>
		/// Sets the value of the <![CDATA[ <see cref="Android.Widget.EditText.Text"/>]]>
		/// </summary>
		/// <param name="value">The value to which the <![CDATA[ <see cref="Android.Widget.EditText.Text"/>]]> is to be set</param><remarks>
		/// If the supplied value is null, then the target is assigned to string.Empty. 
		/// The ToString method of the supplied object is called to determine the text.
		/// </remarks>
		public override void SetValue(object value)
		{
			var textView = this.EditText;
			if ((textView == null))
			{
				return;
			}
			value = (value ?? string.Empty);
			textView.Text = value.ToString();
		}
		/// <summary>
		/// The mode of this target binding - always TwoWay
		/// </summary>
		public override Cirrious.MvvmCross.Binding.MvxBindingMode DefaultMode
		{
			get
			{
				return Cirrious.MvvmCross.Binding.MvxBindingMode.TwoWay;
			}
		}
		/// <summary>
		/// Subscribes to the FocusChange event of the control
		/// </summary>
		public override void SubscribeToEvents()
		{
			var textView = this.EditText;
			if ((textView == null) || _subscribed)
			{
				return;
			}
			textView.FocusChange += HandleFocusChange;
			_subscribed = true;
		}
		
		/// <summary>
		/// Reports the current text when the control loses focus
		/// </summary>
		private void HandleFocusChange(object sender, Android.Views.View.FocusChangeEventArgs e)
		{
			var textView = this.EditText;
			if ((textView == null))
			{
				return;
			}
			if (!e.HasFocus)
			{
				this.FireValueChanged(textView.Text);
			}
		}
		/// <summary>
		/// Gets the type of the control value which is being set - in this case a string
		/// </summary>
		public override System.Type TargetType
		{
			get
			{
				return typeof(string);
			}
		}
		/// <summary>
		/// Cleans up any resources held by the target binding
		/// </summary>
		/// <param name="isDisposing">Indicates whether this method was called by a .Dispose call rather than by the Garbage Collector</param>
		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				var textView = this.EditText;
				if (((textView != null) 
							&& _subscribed))
				{
					textView.FocusChange -= HandleFocusChange;
					_subscribed = false;
				}
			}
			base.Dispose(isDisposing);
		}
		/// <summary>
		/// Gets the <![CDATA[ <see cref="Android.Widget.EditText"/>]]> as the underlying typed target
		/// </summary>
		protected Android.Widget.EditText EditText
		{
			get
			{
				return (Android.Widget.EditText)this.Target;
			}
		}
	}
}
