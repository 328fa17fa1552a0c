using System.Linq;
using BEPUphysics;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using BEPUphysics.Constraints;
using BEPUphysics.CollisionTests.CollisionAlgorithms;

namespace AvatarSlapFight
{
    /// <summary>
    /// Contains different setting configurations for the BEPUphysics library which can be applied to a space.
    /// </summary>
    public static class ConfigurationHelper
    {
        #region Default

        /// <summary>
        /// Applies default settings to a simulation.
        /// </summary>
        /// <param name="space">Space to change to the default configuration.</param>
        public static void ApplyDefaultSettings(Space space)
        {

            //Prevents angular momentum from leaking through when friction limits the twisting motion.
            BEPUphysics.Settings.MotionSettings.ConserveAngularMomentum = false;

            //Use the default integration modes.
            BEPUphysics.Settings.MotionSettings.DefaultPositionUpdateMode = BEPUphysics.PositionUpdating.PositionUpdateMode.Discrete;
            // Defaults switch RK4 off; ApplyRotationSettings turns it back on, so call that after
            // this one.
            BEPUphysics.Settings.MotionSettings.UseRk4AngularIntegration = false;

            // These are global statics except IterationLimit; every Space in the process sees
            // them, whichever space is passed.
            SolverSettings.DefaultMinimumIterations = 1;
            // The solver runs between DefaultMinimumIterations and this many iterations per step.
            space.Solver.IterationLimit = 10;

            // Later presets depend on this baseline; apply defaults first, then one preset.
            GeneralConvexPairTester.UseSimplexCaching = false;
            BEPUphysics.Settings.MotionSettings.UseExtraExpansionForContinuousBoundingBoxes = false;


        }
        #endregion

        #region Rotation Asystem

        /// <summary>
        /// Recommended for highly rotating situations.  With this, and angular momentum conservation, highly rotational avatars are much more stable.  
        /// Side effects may include increased angular frictional power and reduction in bounciness.
        /// High performance cost.
        /// </summary>
        public static void ApplyRotationSettings()
        {
            //Conserving angular momentum messes with twisting friction, keeping the spinning bracket from doing its thing.
            //Angular motors will still conserve up to the max motor force available in the first velocity-correcting iteration.
            BEPUphysics.Settings.MotionSettings.ConserveAngularMomentum = true;

            //Use accurate angular integration mode.  This improves the accuracy of rotational motion.
            BEPUphysics.Settings.MotionSettings.UseRk4AngularIntegration = true;
        }
        #endregion

        #region Semi Speedy

        /// <summary>
        /// Recommended for fast scenarios.  Applies settings which help improve the performance of the space without a significant decrease in stability.
        /// Has a negative effect on bounciness, however.
        /// </summary>
        public static void ApplySemiSpeedySettings()
        {
            //We only want one iteration preferably; this will prevent bouncy objects because restitution only occurs
            //on the first iteration, and friction impulses can be negative in later iterations.
            SolverSettings.DefaultMinimumIterations = 0;
        }
        #endregion

        #region Super Speedy

        /// <summary>
        /// Recommended for fastest performance at the cost of stability and bounciness.
        /// </summary>
        public static void ApplySuperSpeedySettings(Space space)
        {
            //We only want one iteration preferably; this will prevent bouncy objects because restitution only occurs
            //on the first iteration, and friction impulses can be negative in later iterations.
            SolverSettings.DefaultMinimumIterations = 0;

            // Half the default limit of 10, trading constraint accuracy for speed.
            space.Solver.IterationLimit = 5;

            //Use a simplex caching scheme with the old collision detection algorithm.
            //This could cause imprecise simulation problems for the old GJK algorithm, but it is slightly faster.
            GeneralConvexPairTester.UseSimplexCaching = true;
        }
        #endregion

        #region Medium-High Stability

        /// <summary>
        /// Certain settings which provide a medium-high level of stability.  Use only if HighStabilitySettings are too slow.
        /// </summary>
        public static void ApplyMediumHighStabilitySettings(Space space)
        {
            // Continuous updating stops fast bodies tunnelling through thin ones, at extra cost
            // per step.
            BEPUphysics.Settings.MotionSettings.DefaultPositionUpdateMode = BEPUphysics.PositionUpdating.PositionUpdateMode.Continuous;
            SolverSettings.DefaultMinimumIterations = 2;
            space.Solver.IterationLimit = 15;
        }
        #endregion

        #region High Stability

        /// <summary>
        /// Provides very stable avatar and ragdoll behavior.  Quite slow, however.  
        /// Completely unsuitable for performance, but highly suitable for providing accuracy.
        /// </summary>
        public static void ApplyHighStabilitySettings(Space space)
        {
            //Use continuous position updating.
            BEPUphysics.Settings.MotionSettings.DefaultPositionUpdateMode = BEPUphysics.PositionUpdating.PositionUpdateMode.Continuous;

            //The continuous bounding box conservatively expands the actual bounding box so that collisions are detected early and not missed in high speed situations.
            BEPUphysics.Settings.MotionSettings.UseExtraExpansionForContinuousBoundingBoxes = true;

            //Get more solver iterations to achieve more accurate constraint corrections.
            SolverSettings.DefaultMinimumIterations = 5;
            // Five times the default limit; with a minimum of 5, every step runs at least five
            // iterations.
            space.Solver.IterationLimit = 50;
        }
        #endregion


    }
}
