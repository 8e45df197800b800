/*
 * Wraps a type's component-model description so that property grids ask each instance, through
 * IPropertyReadOnlyCallback.IsReadOnly, whether a property is read-only. ReadOnlyCallback<T> adds
 * a Provider chained to the type's current provider. For each instance, that provider builds a
 * Descriptor. The Descriptor rewraps every property list so that each property's IsReadOnly goes
 * to the instance, while values still pass through to the original descriptor. The registered set
 * keeps a type from getting a second provider.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ValviDor.Windows.Forms.LCDDash
{
	/// <summary>
	/// Lets each instance of a type decide which of its properties are read-only in a property
	/// grid, through IPropertyReadOnlyCallback.
	/// </summary>
	public static class CustomProperty
	{
		/// <summary>
		/// Types already given a provider. The lock in ReadOnlyCallback keeps two threads from
		/// registering the same type at once.
		/// </summary>
		static readonly HashSet<Type> registered = new HashSet<Type>();

		/// <summary>
		/// Registers (once per type) a description provider whose property descriptors ask the
		/// instance's IsReadOnly, handing it the original descriptor.
		/// </summary>
		public static void ReadOnlyCallback<T>()
		{
			lock (registered)
			{
				// HashSet.Add returns false for a type seen before, so repeat calls add nothing.
				// Without this check, each call would stack another provider and wrap every
				// descriptor once more.
				if (registered.Add(typeof(T)))
				{
					// The type's current provider becomes the parent, so attributes, converters
					// and the rest of the type information still come from it.
					TypeDescriptor.AddProvider(new Provider(TypeDescriptor.GetProvider(typeof(T))), typeof(T));
				}
			}
		}

		class Provider : TypeDescriptionProvider
		{
			public Provider(TypeDescriptionProvider parent) : base(parent)
			{
			}

			public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
			{
				// An instance that does not implement the callback, or a null instance in a
				// type-level query, gives a null owner, and Wrap then returns the properties
				// unchanged.
				return new Descriptor(base.GetTypeDescriptor(objectType, instance), instance as IPropertyReadOnlyCallback);
			}
		}

		class Descriptor : CustomTypeDescriptor
		{
			readonly IPropertyReadOnlyCallback owner;

			public Descriptor(ICustomTypeDescriptor parent, IPropertyReadOnlyCallback owner) : base(parent)
			{
				this.owner = owner;
			}

			public override PropertyDescriptorCollection GetProperties()
			{
				return Wrap(base.GetProperties());
			}

			public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
			{
				return Wrap(base.GetProperties(attributes));
			}

			PropertyDescriptorCollection Wrap(PropertyDescriptorCollection properties)
			{
				if (owner == null)
				{
					return properties;
				}
				// Wraps every descriptor, keeping the order and count of the original collection.
				return new PropertyDescriptorCollection(properties.Cast<PropertyDescriptor>().Select(pd => new ReadOnlyDescriptor(pd, owner)).ToArray());
			}
		}

		class ReadOnlyDescriptor : PropertyDescriptor
		{
			readonly PropertyDescriptor inner;
			readonly IPropertyReadOnlyCallback owner;

			/// <summary>
			/// base(inner) copies the wrapped descriptor's name and attributes.
			/// </summary>
			public ReadOnlyDescriptor(PropertyDescriptor inner, IPropertyReadOnlyCallback owner) : base(inner)
			{
				this.inner = inner;
				this.owner = owner;
			}

			public override bool IsReadOnly
			{
				// Asked on every read, so the answer can follow the instance's current state.
				// DisplayComponent's default returns the inner descriptor's own value.
				get { return owner.IsReadOnly(inner); }
			}

			public override Type ComponentType
			{
				get { return inner.ComponentType; }
			}

			public override Type PropertyType
			{
				get { return inner.PropertyType; }
			}

			public override bool CanResetValue(object component)
			{
				return inner.CanResetValue(component);
			}

			public override object GetValue(object component)
			{
				return inner.GetValue(component);
			}

			public override void ResetValue(object component)
			{
				inner.ResetValue(component);
			}

			public override void SetValue(object component, object value)
			{
				inner.SetValue(component, value);
				// Raises the value-changed handlers added to this wrapper, which are kept apart
				// from those of the inner descriptor.
				OnValueChanged(component, EventArgs.Empty);
			}

			public override bool ShouldSerializeValue(object component)
			{
				return inner.ShouldSerializeValue(component);
			}
		}
	}
}
