// Stand-in for MvvmCross 3: the map from view-model type to view type. AddAll(assembly) maps each concrete
// IMvxView class to the view model named by its [MvxViewFor] attribute, else to the concrete view-model type of
// its ViewModel property (the most derived one, as views redeclare it with `new`).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore.Exceptions;
using Cirrious.MvvmCross.ViewModels;

namespace Cirrious.MvvmCross.Views
{
	public interface IMvxView
	{
		IMvxViewModel ViewModel { get; set; }
	}

	public interface IMvxViewsContainer
	{
		Type GetViewType(Type viewModelType);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class MvxViewForAttribute : Attribute
	{
		public MvxViewForAttribute(Type viewModel)
		{
			ViewModel = viewModel;
		}

		public Type ViewModel { get; private set; }
	}

	public class MvxViewsContainer : IMvxViewsContainer
	{
		private readonly Dictionary<Type, Type> views = new Dictionary<Type, Type>();

		public void Add(Type viewModelType, Type viewType)
		{
			lock (views)
				views[viewModelType] = viewType;
		}

		public void AddAll(Assembly assembly)
		{
			foreach (var viewType in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(IMvxView).IsAssignableFrom(t)))
			{
				var viewModelType = FindViewModelType(viewType);
				if (viewModelType != null)
					Add(viewModelType, viewType);
			}
		}

		public Type GetViewType(Type viewModelType)
		{
			Type viewType;
			lock (views)
				if (views.TryGetValue(viewModelType, out viewType))
					return viewType;
			throw new MvxException("No view is known for " + viewModelType.FullName);
		}

		private static Type FindViewModelType(Type viewType)
		{
			var attribute = (MvxViewForAttribute)viewType.GetCustomAttributes(typeof(MvxViewForAttribute), true).FirstOrDefault();
			if (attribute != null)
				return attribute.ViewModel;
			for (var type = viewType; type != null; type = type.BaseType)
			{
				var property = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
					.FirstOrDefault(p => p.Name == "ViewModel" && typeof(IMvxViewModel).IsAssignableFrom(p.PropertyType));
				if (property != null)
					return property.PropertyType.IsInterface || property.PropertyType.IsAbstract ? null : property.PropertyType;
			}
			return null;
		}
	}
}
