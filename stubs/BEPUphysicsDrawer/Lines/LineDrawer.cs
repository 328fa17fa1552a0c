// Stand-in for the BEPUphysics demos' BEPUphysicsDrawer.Lines.LineDrawer, the debug drawer that shows constraints as
// lines. A plain stand-in: it records what is added and draws nothing.
using System.Collections.Generic;

namespace BEPUphysicsDrawer.Lines
{
    public class LineDrawer
    {
        readonly List<LineDisplayObjectBase> m_displayed = new List<LineDisplayObjectBase>();

        /// <summary>
        /// Records a constraint for display and returns its display object, or null when there is nothing to
        /// display (a null argument).
        /// </summary>
        public LineDisplayObjectBase Add(object objectToDisplay)
        {
            if (objectToDisplay == null)
                return null;
            LineDisplayObjectBase displayObject = new LineDisplayObjectBase();
            m_displayed.Add(displayObject);
            return displayObject;
        }
    }
}
