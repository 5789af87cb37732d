// Stand-in for MvvmCross 3: INotifyPropertyChanged whose PropertyChanged is raised on the UI thread
// (through the registered IMvxMainThreadDispatcher; inline while none is registered).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Cirrious.CrossCore.Core;

namespace Cirrious.MvvmCross.ViewModels
{
	public interface IMvxNotifyPropertyChanged : INotifyPropertyChanged
	{
		void RaisePropertyChanged(string whichProperty);
	}

	public abstract class MvxNotifyPropertyChanged : MvxMainThreadDispatchingObject, IMvxNotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public void RaisePropertyChanged<T>(Expression<Func<T>> property)
		{
			RaisePropertyChanged(GetPropertyName(property));
		}

		public void RaisePropertyChanged(string whichProperty)
		{
			var args = new PropertyChangedEventArgs(whichProperty);
			InvokeOnMainThread(() =>
			{
				var handler = PropertyChanged;
				if (handler != null)
					handler(this, args);
			});
		}

		protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(storage, value))
				return false;
			storage = value;
			RaisePropertyChanged(propertyName);
			return true;
		}

		protected bool SetProperty<T>(ref T storage, T value, Expression<Func<T>> property)
		{
			return SetProperty(ref storage, value, GetPropertyName(property));
		}

		private static string GetPropertyName<T>(Expression<Func<T>> property)
		{
			var body = property.Body;
			var unary = body as UnaryExpression;
			if (unary != null)
				body = unary.Operand;
			// Any member access is accepted here, fields, static members and other objects'
			// properties included; MvvmCross throws an ArgumentException unless the expression
			// names an instance property of this object.
			var member = body as MemberExpression;
			if (member == null)
				throw new ArgumentException("Expected a property expression such as () => Name", "property");
			return member.Member.Name;
		}
	}

	public static class MvxNotifyPropertyChangedExtensions
	{
		// Sets the field and raises PropertyChanged only when the value changes; returns the new value.
		public static TRet RaiseAndSetIfChanged<TObj, TRet>(this TObj source, ref TRet backingField, TRet newValue, [CallerMemberName] string propertyName = "")
			where TObj : IMvxNotifyPropertyChanged
		{
			if (EqualityComparer<TRet>.Default.Equals(backingField, newValue))
				return newValue;
			backingField = newValue;
			source.RaisePropertyChanged(propertyName);
			return newValue;
		}
	}
}
