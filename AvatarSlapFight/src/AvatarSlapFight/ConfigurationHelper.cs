/*
 * Presets for the BEPUphysics simulation that trade speed against stability. They change global
 * MotionSettings, SolverSettings and convex pair-test switches, and some presets also change the
 * solver iteration limit of the space passed in. ApplyDefaultSettings sets every value the other
 * presets touch, so calling it first clears any earlier preset. The other presets change only part
 * of it, so the last call wins for each value it sets.
 */
using BEPUphysics;
using BEPUphysics.Settings;
using BEPUphysics.PositionUpdating;
using BEPUphysics.Constraints;
using Microsoft.Xna.Framework;


namespace AvatarSlapFight
{
    public static class ConfigurationHelper
    {
        /// <summary>
        /// Baseline of discrete position updates, plain angular integration, at least one and at
        /// most ten solver iterations, and simplex caching and extra bounding-box expansion both
        /// off.
        /// </summary>
        public static void ApplyDefaultSettings(Space space)
        {
            MotionSettings.ConserveAngularMomentum = false;
            MotionSettings.DefaultPositionUpdateMode = PositionUpdateMode.Discrete;
            MotionSettings.UseRk4AngularIntegration = false;
            SolverSettings.DefaultMinimumIterations = 1;
            // The iteration limit belongs to this space, while the other lines here change static
            // settings that are not tied to any one space.
            space.Solver.IterationLimit = 10;

            BEPUphysics.CollisionTests.CollisionAlgorithms.GeneralConvexPairTester.UseSimplexCaching = false;
            MotionSettings.UseExtraExpansionForContinuousBoundingBoxes = false;
        }

        /// <summary>
        /// Touches only the two angular flags and takes no space, so it can be layered on top of
        /// any other preset.
        /// </summary>
        public static void ApplyRotationSettings()
        {
            MotionSettings.ConserveAngularMomentum = true;
            MotionSettings.UseRk4AngularIntegration = true;
        }

        public static void ApplySemiSpeedySettings()
        {
            
            SolverSettings.DefaultMinimumIterations = 0;
        }

        /// <summary>
        /// Halves the baseline limit of 10 to 5 iterations, lets the solver stop after zero
        /// iterations, and turns simplex caching back on.
        /// </summary>
        public static void ApplySuperSpeedySettings(Space space)
        {
            
            SolverSettings.DefaultMinimumIterations = 0;
            space.Solver.IterationLimit = 5;

            BEPUphysics.CollisionTests.CollisionAlgorithms.GeneralConvexPairTester.UseSimplexCaching = true;
        }

        public static void ApplyMediumHighStabilitySettings(Space space)
        {
            MotionSettings.DefaultPositionUpdateMode = PositionUpdateMode.Continuous;
            SolverSettings.DefaultMinimumIterations = 2;
            space.Solver.IterationLimit = 15;
        }

        /// <summary>
        /// Continuous updates plus extra bounding-box expansion, 5 to 50 iterations: the costliest
        /// preset here.
        /// </summary>
        public static void ApplyHighStabilitySettings(Space space)
        {
            MotionSettings.DefaultPositionUpdateMode = PositionUpdateMode.Continuous;
            MotionSettings.UseExtraExpansionForContinuousBoundingBoxes = true;
            SolverSettings.DefaultMinimumIterations = 5;
            space.Solver.IterationLimit = 50;
        }
    }
}
