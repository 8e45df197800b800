/*
 * Design-time designer for VideoOverlay that repaints the control on component changes and hides
 * its Font and ForeColor properties from the designer. Initialize and Dispose add and remove a
 * ComponentChanged handler that refreshes changed VideoOverlay instances. PreFilterProperties runs
 * after the base class has filled the property table and swaps in modified descriptors for the two
 * names.
 */
#region Using Directives

using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

#endregion

namespace ValviDor.Windows.Forms.Design
{
	/// <summary>
	/// Provides a designer for the <see cref="VideoOverlay"/> control.
	/// </summary>
	[System.Security.Permissions.PermissionSet(
		System.Security.Permissions.SecurityAction.Demand,
		Name="FullTrust"
		)]
	[ToolboxItemFilter("ValviDor.Windows.Forms.VideoOverlay", ToolboxItemFilterType.Require)]
	public class VideoOverlayDesigner : ControlDesigner
	{
		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			IComponentChangeService service = GetService(typeof(IComponentChangeService)) as IComponentChangeService;
			if (service != null)
			{
				service.ComponentChanged += new ComponentChangedEventHandler(OnComponentChanged);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				IComponentChangeService service = GetService(typeof(IComponentChangeService)) as IComponentChangeService;
				if (service != null)
				{
					service.ComponentChanged -= new ComponentChangedEventHandler(OnComponentChanged);
				}
			}
			base.Dispose(disposing);
		}
		
		private void OnComponentChanged(object sender, ComponentChangedEventArgs e)
		{
			if (e.Component is VideoOverlay)
			{
				(e.Component as VideoOverlay).Refresh();
			}
		}

		protected override void PreFilterProperties(IDictionary properties)
		{
			base.PreFilterProperties (properties);

			string[] props = new string[] {"Font", "ForeColor"};

			foreach (string prop in props)
			{
				// A name with no entry in the table yields null and is skipped.
				PropertyDescriptor propDesc = (PropertyDescriptor)properties[prop];
				if (propDesc != null)
				{
					AttributeCollection attributes = propDesc.Attributes;

					// The existing attributes are not edited in place; they are copied into an
					// array one slot longer with Browsable(false) at the end, e.g. 3 attributes
					// give a 4-slot array with the new one at index 3.
					Attribute[] attrs = new Attribute[attributes.Count + 1];

					attributes.CopyTo(attrs, 0);
					attrs[attributes.Count] = new BrowsableAttribute(false);

					// The rebuilt descriptor replaces the original under the same key, so anything
					// reading the table afterwards sees the version that carries Browsable(false).
					propDesc = TypeDescriptor.CreateProperty(propDesc.ComponentType, prop, propDesc.PropertyType, attrs);
					properties[prop] = propDesc;
				}
			}
		}
	}
}
