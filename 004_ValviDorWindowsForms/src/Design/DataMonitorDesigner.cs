/*
 * Design-time designer for DataMonitor that repaints the control whenever the designer host
 * reports a component change. Initialize subscribes a handler to the component change service,
 * Dispose removes it, and the handler calls Refresh only when the changed component is a
 * DataMonitor.
 */
#region Using Directives

using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

#endregion

namespace ValviDor.Windows.Forms.Design
{
	/// <summary>
	/// Provides a designer for the <see cref="DataMonitor"/> control.
	/// </summary>
	[System.Security.Permissions.PermissionSet(
		System.Security.Permissions.SecurityAction.Demand,
		Name="FullTrust"
		)]
	public class DataMonitorDesigner : ControlDesigner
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
					// A new delegate over the same instance method compares equal to the one added
					// in Initialize, so this removes it and the service stops calling into a
					// disposed designer.
					service.ComponentChanged -= new ComponentChangedEventHandler(OnComponentChanged);
				}
			}
			base.Dispose(disposing);
		}

		private void OnComponentChanged(object sender, ComponentChangedEventArgs e)
		{
			// ComponentChanged is raised for changes to any component the service tracks, not just
			// this one, so other component types are ignored.
			if (e.Component is DataMonitor)
			{
				(e.Component as DataMonitor).Refresh();
			}
		}
	}
}
