using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;

namespace CyveDex.Controls
{
	/// <summary>
	/// Base of the objects a control is made of (traces, cursors, scales)
	/// </summary>
	public abstract class SubObjectBase
	{
		/// <summary>
		/// Raised when a property changes
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised to find the object known by a name
		/// </summary>
		public event ObjectSearchEventHandler ObjectSearch;

		/// <summary>
		/// Raises PropertyChanged
		/// </summary>
		/// <param name="PropertyName">Name of the changed property</param>
		protected void OnPropertyChanged(string PropertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(PropertyName));
		}

		/// <summary>
		/// Raises ObjectSearch
		/// </summary>
		/// <param name="Name">Name of the object to find</param>
		/// <returns>The object found, or null</returns>
		protected object OnObjectSearch(string Name)
		{
			ObjectSearchEventHandler handler = ObjectSearch;
			if (handler == null)
				return null;
			return handler(Name);
		}

		/// <summary>
		/// Connects the object to its channels; an object without channels has nothing to do
		/// </summary>
		public virtual void Connect()
		{
		}

		/// <summary>
		/// Disconnects the object from its channels; an object without channels has nothing to do
		/// </summary>
		public virtual void Disconnect()
		{
		}
	}

	/// <summary>
	/// Base of the collections of sub-objects: passes on its items' events as its own
	/// </summary>
	public abstract class SubObjectCollection : CollectionBase
	{
		/// <summary>
		/// Raised when an item's property changes, or when items are added, removed or replaced
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised when an item searches for an object by name
		/// </summary>
		public event ObjectSearchEventHandler ObjectSearch;

		/// <summary>
		/// Connects every item to its channels
		/// </summary>
		public void Connect()
		{
			foreach (SubObjectBase item in this)
				item.Connect();
		}

		/// <summary>
		/// Disconnects every item from its channels
		/// </summary>
		public void Disconnect()
		{
			foreach (SubObjectBase item in this)
				item.Disconnect();
		}

		/// <summary>
		/// Returns true while the collection holds a single item with every property at its default
		/// </summary>
		public bool IsDefaultState()
		{
			if (Count != 1)
				return false;
			foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(List[0]))
			{
				if (pd.ShouldSerializeValue(List[0]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Hooks a new item's events
		/// </summary>
		protected override void OnInsertComplete(int index, object value)
		{
			Hook((SubObjectBase)value);
			OnItemsChanged(value);
		}

		/// <summary>
		/// Unhooks a removed item's events
		/// </summary>
		protected override void OnRemoveComplete(int index, object value)
		{
			Unhook((SubObjectBase)value);
			OnItemsChanged(value);
		}

		/// <summary>
		/// Moves the events from the replaced item to the new one
		/// </summary>
		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			Unhook((SubObjectBase)oldValue);
			Hook((SubObjectBase)newValue);
			OnItemsChanged(newValue);
		}

		/// <summary>
		/// Unhooks every item before the collection is cleared
		/// </summary>
		protected override void OnClear()
		{
			foreach (SubObjectBase item in this)
				Unhook(item);
		}

		/// <summary>
		/// Reports that the collection was cleared
		/// </summary>
		protected override void OnClearComplete()
		{
			OnItemsChanged(this);
		}

		private void Hook(SubObjectBase Item)
		{
			Item.PropertyChanged += new PropertyChangedEventHandler(OnItemPropertyChanged);
			Item.ObjectSearch += new ObjectSearchEventHandler(OnItemObjectSearch);
		}

		private void Unhook(SubObjectBase Item)
		{
			Item.PropertyChanged -= new PropertyChangedEventHandler(OnItemPropertyChanged);
			Item.ObjectSearch -= new ObjectSearchEventHandler(OnItemObjectSearch);
		}

		private void OnItemsChanged(object Sender)
		{
			OnItemPropertyChanged(Sender, new PropertyChangedEventArgs("Items"));
		}

		// Passes an item's property change on as the collection's own
		private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(sender, e);
		}

		// Passes an item's search on as the collection's own
		private object OnItemObjectSearch(string Name)
		{
			ObjectSearchEventHandler handler = ObjectSearch;
			if (handler == null)
				return null;
			return handler(Name);
		}
	}

	/// <summary>
	/// Type converter of the sub-objects: expandable in the property grid, and converts to the
	/// InstanceDescriptor the designer writes code from
	/// </summary>
	public class ObjectTypeConverter : ExpandableObjectConverter
	{
		/// <summary>
		/// Adds InstanceDescriptor to the types the object converts to
		/// </summary>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(InstanceDescriptor))
				return true;
			return base.CanConvertTo(context, destinationType);
		}

		/// <summary>
		/// Converts a sub-object to its parameterless constructor, marked incomplete so the
		/// designer then writes the changed properties
		/// </summary>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(InstanceDescriptor) && value is SubObjectBase)
				return new InstanceDescriptor(value.GetType().GetConstructor(Type.EmptyTypes), null, false);
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
