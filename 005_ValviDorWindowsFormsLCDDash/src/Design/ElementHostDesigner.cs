using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms.Integration;
using System.Security.Permissions;

namespace ValviDor.Windows.Forms.LCDDash.Design
{
    // Fixes bug in VS2005 where inserting an ElementHost control onto a Form does not display it correctly.

    /// <summary>
    /// Fixes bug in VS2005 where inserting an ElementHost control onto a Form does not display it correctly.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class ElementHostDesigner : ControlDesigner
    {
        /// <summary>
        /// Initializes the designer with the specified component.
        /// </summary>
        /// <param name="component">The IComponent to associate with the designer.</param>
        public override void Initialize(IComponent component)
        {
            // The base class must be initialized before GetService can return host services.
            base.Initialize(component);

            IComponentChangeService service = GetService(typeof(IComponentChangeService))
                as IComponentChangeService;

            // The change service can be missing outside a design host, so the subscription is
            // skipped rather than throwing.
            if (service != null)
            {
                // The handler sees every component change on the design surface, not only this
                // designer's control.
                service.ComponentChanged +=
                    new ComponentChangedEventHandler(OnComponentChanged);
            }
        }

        /// <summary>
        /// Stops following the design surface's changes.
        /// </summary>
        /// <param name="disposing">true to release managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                IComponentChangeService service = GetService(typeof(IComponentChangeService))
                    as IComponentChangeService;
                if (service != null)
                {
                    service.ComponentChanged -=
                        new ComponentChangedEventHandler(OnComponentChanged);
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// When a component is changed in the designer, refresh the ElementHost.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The change details.</param>
        private void OnComponentChanged(object sender,
            ComponentChangedEventArgs e)
        {
            // Only ElementHost changes trigger a repaint; all other changes are ignored.
            if (e.Component is ElementHost)
            {
                ((ElementHost)e.Component).Refresh();
            }
        }
    }
}
