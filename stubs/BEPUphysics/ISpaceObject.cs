// Stand-in for BEPUphysics 0.16's ISpaceObject: what Space.Add/Remove accept (entities, constraints, solver groups,
// EntityMover, EntityRotator). Space tells the kinds apart itself, so the interface carries no members.
namespace BEPUphysics
{
    public interface ISpaceObject
    {
    }
}
