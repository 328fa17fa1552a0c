// Stand-in for the BEPUphysics demos' BEPUphysicsDrawer.Lines.LineDisplayObjectBase: the line display object of one
// constraint. A plain stand-in that only keeps whether it is drawn; nothing is drawn.
namespace BEPUphysicsDrawer.Lines
{
    public class LineDisplayObjectBase
    {
        /// <summary>Whether the constraint's lines would be drawn.</summary>
        public bool IsDrawing { get; set; } = true;
    }
}
