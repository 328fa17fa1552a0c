// Stand-in for BEPUphysics 0.16's PositionUpdateMode (discrete or continuous collision detection).
namespace BEPUphysics.PositionUpdating
{
    public enum PositionUpdateMode
    {
        Discrete,
        Continuous
    }
}
