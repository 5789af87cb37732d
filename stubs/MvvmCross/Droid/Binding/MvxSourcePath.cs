// Stand-in for MvvmCross 3 (binding, platform-neutral): the source side of a binding. A path such as "Item.Name",
// "Items[2].Title", "." or "" is read from the data context; each object along it that raises PropertyChanged (or,
// for an indexer, CollectionChanged) is watched, and Changed is raised when any step changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cirrious.MvvmCross.Binding.Bindings.Target;

namespace Cirrious.MvvmCross.Binding.Bindings.Source
{
	public class MvxSourcePathObserver : IDisposable
	{
		private class Step
		{
			public string Name;
			public object Index;
		}

		private readonly object root;
		private readonly List<Step> steps = new List<Step>();
		private readonly List<object> watched = new List<object>();
		private bool disposed;

		public MvxSourcePathObserver(object root, string path)
		{
			this.root = root;
			foreach (var part in (path ?? "").Trim().Split('.'))
			{
				var text = part.Trim();
				var bracket = text.IndexOf('[');
				if (bracket != 0 && text.Length > 0)
					steps.Add(new Step { Name = bracket < 0 ? text : text.Substring(0, bracket) });
				for (; bracket >= 0; bracket = text.IndexOf('[', bracket + 1))
				{
					var close = text.IndexOf(']', bracket);
					var index = text.Substring(bracket + 1, close - bracket - 1).Trim().Trim('\'', '"');
					int number;
					steps.Add(new Step { Index = int.TryParse(index, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? (object)number : index });
				}
			}
			Watch();
		}

		public event EventHandler Changed;

		// False when a step cannot be read (null on the way, no such property or index).
		public bool TryGetValue(out object value)
		{
			value = root;
			foreach (var step in steps)
			{
				if (value == null || !TryRead(value, step, out value))
				{
					value = null;
					return false;
				}
			}
			return true;
		}

		public Type ValueType
		{
			get
			{
				object owner;
				if (steps.Count == 0 || !TryGetOwner(out owner) || owner == null)
					return typeof(object);
				var last = steps[steps.Count - 1];
				if (last.Name != null)
				{
					var property = MvxReflection.FindProperty(owner.GetType(), last.Name);
					return property != null ? property.PropertyType : typeof(object);
				}
				var indexer = owner.GetType().GetProperties().FirstOrDefault(p => p.GetIndexParameters().Length == 1);
				return indexer != null ? indexer.PropertyType : typeof(object);
			}
		}

		public void SetValue(object value)
		{
			object owner;
			if (steps.Count == 0 || !TryGetOwner(out owner) || owner == null)
				return;
			var last = steps[steps.Count - 1];
			if (last.Name != null)
			{
				var property = MvxReflection.FindProperty(owner.GetType(), last.Name);
				if (property != null && property.CanWrite)
					property.SetValue(owner, MvxValueCoercion.To(value, property.PropertyType));
				return;
			}
			var list = owner as IList;
			if (list != null && last.Index is int)
				list[(int)last.Index] = value;
			else if (owner is IDictionary)
				((IDictionary)owner)[last.Index] = value;
		}

		private bool TryGetOwner(out object owner)
		{
			owner = root;
			for (var i = 0; i < steps.Count - 1; i++)
				if (owner == null || !TryRead(owner, steps[i], out owner))
					return false;
			return true;
		}

		private static bool TryRead(object source, Step step, out object value)
		{
			value = null;
			if (step.Name != null)
			{
				var property = MvxReflection.FindProperty(source.GetType(), step.Name);
				if (property == null || !property.CanRead)
					return false;
				try
				{
					value = property.GetValue(source);
					return true;
				}
				catch (TargetInvocationException)
				{
					return false;
				}
			}
			var list = source as IList;
			if (list != null && step.Index is int)
			{
				var i = (int)step.Index;
				if (i < 0 || i >= list.Count)
					return false;
				value = list[i];
				return true;
			}
			var dictionary = source as IDictionary;
			if (dictionary != null)
			{
				if (!dictionary.Contains(step.Index))
					return false;
				value = dictionary[step.Index];
				return true;
			}
			var indexer = source.GetType().GetProperties().FirstOrDefault(p => p.GetIndexParameters().Length == 1 && p.GetIndexParameters()[0].ParameterType.IsInstanceOfType(step.Index));
			if (indexer == null)
				return false;
			try
			{
				value = indexer.GetValue(source, new[] { step.Index });
				return true;
			}
			catch (TargetInvocationException)
			{
				return false;
			}
		}

		// Subscribes to every object along the path (the owner of each step).
		private void Watch()
		{
			Unwatch();
			object current = root;
			foreach (var step in steps)
			{
				if (current == null)
					break;
				var notify = current as INotifyPropertyChanged;
				if (notify != null)
				{
					notify.PropertyChanged += OnPropertyChanged;
					watched.Add(notify);
				}
				var collection = step.Index != null ? current as INotifyCollectionChanged : null;
				if (collection != null)
				{
					collection.CollectionChanged += OnCollectionChanged;
					watched.Add(collection);
				}
				if (!TryRead(current, step, out current))
					break;
			}
		}

		private void Unwatch()
		{
			foreach (var item in watched)
			{
				if (item is INotifyPropertyChanged)
					((INotifyPropertyChanged)item).PropertyChanged -= OnPropertyChanged;
				if (item is INotifyCollectionChanged)
					((INotifyCollectionChanged)item).CollectionChanged -= OnCollectionChanged;
			}
			watched.Clear();
		}

		/// <summary>
		/// In this stub a name matching any step's property, raised by any watched object,
		/// refreshes the whole path; in MvvmCross each source step reacts only to its own
		/// property's name or an empty name.
		/// </summary>
		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var name = e.PropertyName;
			if (string.IsNullOrEmpty(name) || name == "Item[]" || steps.Any(s => s.Name == name))
				Refresh();
		}

		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Refresh();
		}

		private void Refresh()
		{
			if (disposed)
				return;
			Watch();
			var handler = Changed;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		public void Dispose()
		{
			disposed = true;
			Unwatch();
		}
	}
}
