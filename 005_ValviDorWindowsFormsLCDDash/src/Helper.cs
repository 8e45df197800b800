/*
 * Reflection helpers that copy, save and restore an object's public instance properties by name.
 * Only writable properties not marked Browsable(false) take part, and copying also skips
 * ReadOnly(true) ones. Saving and restoring use the same filter, so a restored object must expose
 * the same property names, or SerializationInfo.GetValue fails on the missing one.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization;

namespace ValviDor.Windows.Forms.LCDDash
{
	static class Helper
	{
		/// <summary>
		/// Sets each qualifying source value on the target property with the same name. Names
		/// missing on the target, or with a different type, are skipped silently.
		/// </summary>
		public static void CopyPropertyValues( object source, object target )
		{
			if ( source == null )
			{
				throw new ArgumentNullException( "source" );
			}
			if ( target == null )
			{
				throw new ArgumentNullException( "target" );
			}

			Type sType = source.GetType();
			Type tType = target.GetType();
			BindingFlags binding = BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public;

			PropertyInfo[] spInfos = sType.GetProperties( binding );
			foreach ( PropertyInfo spInfo in spInfos )
			{
				if ( spInfo.CanWrite && !IsReadOnly( spInfo ) && IsBrowsable( spInfo ) )
				{
					object value = spInfo.GetValue( source, null );
					PropertyInfo tpInfo = tType.GetProperty( spInfo.Name, binding );
					if ( tpInfo != null && tpInfo.PropertyType == spInfo.PropertyType )
					{
						tpInfo.SetValue( target, value, null );
					}
				}
			}
		}

		public static void SerializeObject( object obj, SerializationInfo info )
		{
			if ( obj == null )
			{
				throw new ArgumentNullException( "obj" );
			}
			if ( info == null )
			{
				throw new ArgumentNullException( "info" );
			}

			BindingFlags binding = BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public;

			PropertyInfo[] pInfos = obj.GetType().GetProperties( binding );
			foreach ( PropertyInfo pInfo in pInfos )
			{
				if ( pInfo.CanWrite && IsBrowsable( pInfo ) )
				{
					info.AddValue( pInfo.Name, pInfo.GetValue( obj, null ) );
				}
			}
		}

		public static void DeserializeObject( object obj, SerializationInfo info )
		{
			if ( obj == null )
			{
				throw new ArgumentNullException( "obj" );
			}
			if ( info == null )
			{
				throw new ArgumentNullException( "info" );
			}

			BindingFlags binding = BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public;

			PropertyInfo[] pInfos = obj.GetType().GetProperties( binding );
			foreach ( PropertyInfo pInfo in pInfos )
			{
				if ( pInfo.CanWrite && IsBrowsable( pInfo ) )
				{
					object value = info.GetValue( pInfo.Name, pInfo.PropertyType );
					pInfo.SetValue( obj, value, null );
				}
			}
		}

		/// <summary>
		/// Only the first ReadOnlyAttribute found on the property counts; with none, the property
		/// is treated as writable.
		/// </summary>
		static bool IsReadOnly( PropertyInfo pInfo )
		{
			object[] attrs = pInfo.GetCustomAttributes( false );
			foreach ( object attr in attrs )
			{
				if ( attr is ReadOnlyAttribute )
				{
					return (attr as ReadOnlyAttribute).IsReadOnly;
				}
			}
			return false;
		}

		/// <summary>
		/// Only the first BrowsableAttribute found counts; with none, the property is treated as
		/// browsable.
		/// </summary>
		static bool IsBrowsable( PropertyInfo pInfo )
		{
			object[] attrs = pInfo.GetCustomAttributes( false );
			foreach ( object attr in attrs )
			{
				if ( attr is BrowsableAttribute )
				{
					return (attr as BrowsableAttribute).Browsable;
				}
			}
			return true;
		}
	}
}
