// Stand-in for the BEPUphysics demos' BEPUphysicsDrawer.Models.ModelDrawer, the debug drawer that shows physics entities
// as models. A plain stand-in: it records what is added and draws nothing. (In BEPU it is abstract with one subclass per
// drawing technique; here it is a plain class so the game can create one.)
using System.Collections.Generic;

namespace BEPUphysicsDrawer.Models
{
    public class ModelDrawer
    {
        readonly List<object> m_displayed = new List<object>();

        /// <summary>
        /// Records an object (an entity) for display and returns its display object, which here is the object itself.
        /// </summary>
        public object Add(object objectToDisplay)
        {
            m_displayed.Add(objectToDisplay);
            return objectToDisplay;
        }

        /// <summary>
        /// Stops displaying an object added before.
        /// </summary>
        public void Remove(object objectToRemove)
        {
            m_displayed.Remove(objectToRemove);
        }
    }
}
