/*
 * Panel trim members that forward each call to those of the panel's instances that act as panel
 * parts.
 */
using System.Linq;
using PRIBEREN.Model;

namespace Model.Impl.Inventor
{
    // Trim members of the older IPanel, over IPanelPart trim members neither model has; kept out of the build.
    partial class PanelImpl
    {
        #region IPanel members

        public bool HasConcaveTrims()
        {
            // Stops at the first part with concave trims, and no instances give false; Cast fails
            // on an instance that is not an IPanelPart.
            foreach (var item in Instances.Cast<IPanelPart>())
            {
                if (item.HasConcaveTrims())
                    return true;
            }

            return false;
        }

        public void SetTrim(Axis route)
        {
            // Instances that are not panel parts are skipped, here and in RemoveTrim.
            foreach (var part in Instances)
            {
                if (part is IPanelPart panelPart)
                {
                    panelPart.SetTrim(route);
                }
            }
        }

        public void RemoveTrim(Axis route)
        {
            foreach (var part in Instances)
            {
                if (part is IPanelPart panelPart)
                {
                    panelPart.RemoveTrim(route);
                }
            }
        }
        #endregion
    }
}
