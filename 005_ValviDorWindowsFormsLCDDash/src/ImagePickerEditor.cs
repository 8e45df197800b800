/*
 * Property-grid editor for string properties that hold either an image file name or a colour name.
 * A value containing a dot counts as a file: it is painted as an aspect-kept thumbnail and edited
 * through a drop-down ListView of the asset option's images. Any other value counts as a colour:
 * it is painted as a swatch and has no drop-down. The ignore flag, cleared by the Enter handler,
 * stops the preset selection from closing the drop-down. The user's first selection closes it, and
 * the chosen key maps back to an image file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using ValviDor.Drawing;

namespace ValviDor.Windows.Forms.LCDDash
{
	class ImagePickerEditor : UITypeEditor
	{
		/// <summary>
		/// Cap on list image size; larger images are scaled down to fit within 100x100.
		/// </summary>
		static Size thumbnailSize = new Size( 100, 100 );

		IWindowsFormsEditorService edSvc;
		bool ignore;

		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
		{
			if ( context != null && context.Instance != null )
			{
				DisplayComponent dc = context.Instance as DisplayComponent;
				PropertyInfo pInfo = dc.GetType().GetProperty( context.PropertyDescriptor.Name, BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public );
				if ( pInfo != null && pInfo.PropertyType == typeof( string ) )
				{
					object value = pInfo.GetValue( dc, null );
					if ( value is string && !(value as string).Contains( "." ) )
					{
						// a color name rather than an image file
						return UITypeEditorEditStyle.None;
					}
				}
			}
			return UITypeEditorEditStyle.DropDown;
		}

		public override bool IsDropDownResizable
		{
			get
			{
				return true;
			}
		}

		public override bool GetPaintValueSupported( ITypeDescriptorContext context )
		{
			return true;
		}

		public override void PaintValue( PaintValueEventArgs e )
		{
			if ( e.Context != null && e.Context.Instance is DisplayComponent )
			{
				DisplayComponent dc = e.Context.Instance as DisplayComponent;
				if ( dc != null && e.Value is string )
				{
					string str = e.Value as string;
					if ( str.Contains( "." ) )
					{
						using ( Image image = GetThumbnailMaintainAspect( dc.GetFile( str ), e.Bounds.Width, e.Bounds.Height ) )
						{
							e.Graphics.DrawImage( image, e.Bounds );
						}
						return;
					}

					Color color = ColorEx.FromName( str );
					if ( !color.IsEmpty )
					{
						using ( Brush brush = new SolidBrush( color ) )
						{
							e.Graphics.FillRectangle( brush, e.Bounds );
						}
					}
					return;
				}
			}
			base.PaintValue( e );
		}

		/// <summary>
		/// Fits the file's image into width by height keeping its aspect, centred on a transparent
		/// bitmap that the caller disposes. Example: a 200x100 image in 100x100 is drawn at 100x50
		/// at y 25.
		/// </summary>
		Image GetThumbnailMaintainAspect( string fileName, int width, int height )
		{
			Bitmap thumbnail = new Bitmap( width, height );
			SizeF size = new SizeF( width, height );
			using ( Image image = Image.FromFile( fileName ) )
			{
				if ( image.Width > image.Height )
				{
					size.Height = size.Width * image.Height / image.Width;
				}
				else
				{
					size.Width = size.Height * image.Width / image.Height;
				}
				PointF location = new PointF( (width - size.Width) / 2f, (height - size.Height) / 2f );
				using ( Graphics g = Graphics.FromImage( thumbnail ) )
				{
					g.DrawImage( image, new RectangleF( location, size ) );
				}
			}
			return thumbnail;
		}

		public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value )
		{
			edSvc = (IWindowsFormsEditorService)provider.GetService( typeof( IWindowsFormsEditorService ) );
			if ( edSvc == null )
			{
				return null;
			}
			if ( context == null || !(context.Instance is DisplayComponent) )
			{
				return null;
			}

			DisplayComponent dc = context.Instance as DisplayComponent;
			AssetOptions o = null;
			if ( dc == null || !dc.GetAssetOptionsByProperty( ref o, context.PropertyDescriptor.Name ) )
			{
				return null;
			}

			try
			{
				ImageList imageList = new ImageList();
				imageList.ColorDepth = ColorDepth.Depth32Bit;

				Image image = null;
				Size imageSize = new Size( 0, 0 );
				// Keeps the size of any image that is wider or taller than the current one, so the
				// result is one image's size, not a per-axis maximum. Example: 80x120 then 150x60
				// ends at 150x60, which is then capped to 100x100.
				foreach ( KeyValuePair<string, AssetOption> kvp in o.AssetList )
				{
					image = Image.FromFile( dc.GetFile( kvp.Value.ImageFile ) );
					if ( image.Width > imageSize.Width || image.Height > imageSize.Height )
					{
						imageSize = image.Size;
					}
					image.Dispose();
				}
				if ( imageSize.Width > thumbnailSize.Width || imageSize.Height > thumbnailSize.Height )
				{
					imageSize = thumbnailSize;
				}
				imageList.ImageSize = imageSize;
				// With its handle made, the list copies each thumbnail it is given, so the thumbnail
				// can be disposed at once.
				IntPtr imageListHandle = imageList.Handle;

				foreach ( KeyValuePair<string, AssetOption> kvp in o.AssetList )
				{
					using ( Image thumbnail = GetThumbnailMaintainAspect( dc.GetFile( kvp.Value.ImageFile ), imageSize.Width, imageSize.Height ) )
					{
						imageList.Images.Add( kvp.Key, thumbnail );
					}
				}

				ListView lvw = new ListView();
				lvw.View = View.LargeIcon;
				lvw.LargeImageList = imageList;
				lvw.MultiSelect = false;
				lvw.BackColor = Color.AntiqueWhite;

				ListViewItem item = null;
				string currentFile = string.Empty;
				if ( value != null && value is string )
				{
					currentFile = value as string;
				}

				// Marking the current file's item selected would fire SelectedIndexChanged; ignore
				// stays true until the list gets focus, so that does not close the drop-down.
				ignore = true;
				foreach ( KeyValuePair<string, AssetOption> kvp in o.AssetList )
				{
					item = lvw.Items.Add( kvp.Key, kvp.Key );
					if ( !string.IsNullOrEmpty( currentFile ) && currentFile == kvp.Value.ImageFile )
					{
						item.Selected = true;
					}
				}

				lvw.SelectedIndexChanged += new EventHandler( lvw_SelectedIndexChanged );
				lvw.Enter += new EventHandler( lvw_Enter );
				lvw.MinimumSize = new Size( imageSize.Width + 60, 400 );

				// Blocks until the drop-down closes. Items were added with the asset key as both
				// text and image key, so ImageKey maps back to the file. With no selection, the
				// incoming value is returned unchanged.
				edSvc.DropDownControl( lvw );

				if ( lvw.SelectedItems.Count > 0 )
				{
					value = o.AssetList[lvw.SelectedItems[0].ImageKey].ImageFile;
				}
				lvw.Dispose();
				imageList.Dispose();
			}
			catch ( Exception ex )
			{
				// Any failure loading images or building the list is traced, and the base editor's
				// result is returned instead.
				Trace.TraceError( ex.Message );
				return base.EditValue( context, provider, value );
			}
			return value;
		}

		void lvw_Enter( object sender, EventArgs e )
		{
			ignore = false;
		}

		/// <summary>
		/// Closes the drop-down once the user has selected exactly one item.
		/// </summary>
		void lvw_SelectedIndexChanged( object sender, EventArgs e )
		{
			if ( ignore || sender == null || !(sender is ListView) )
			{
				return;
			}
			ListView lvw = sender as ListView;
			if ( lvw.IsHandleCreated && lvw.SelectedItems.Count == 1 )
			{
				edSvc.CloseDropDown();
			}
		}
	}
}
