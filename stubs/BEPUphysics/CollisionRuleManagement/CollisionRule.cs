// Stand-in for BEPUphysics 0.16's CollisionRule and CollisionRules. Normal pairs collide; NoSolver pairs are detected
// (InitialCollisionDetected fires) but get no contact response. Declared in increasing strictness, as callers compare
// rules with '<= CollisionRule.Normal'.
namespace BEPUphysics.CollisionRuleManagement
{
    public enum CollisionRule
    {
        Normal,
        NoSolver
    }

    /// <summary>Per-object collision rules; a pair uses the stricter of the two Personal rules.</summary>
    public class CollisionRules
    {
        internal CollisionRules()
        {
            Personal = CollisionRule.Normal;
        }

        public CollisionRule Personal { get; set; }
    }
}
