// Stand-in for BEPUphysics 0.16's MotionSettings: global switches set by the game's presets. The values are kept;
// Jitter2 integrates the motion its own way.
using BEPUphysics.PositionUpdating;

namespace BEPUphysics.Settings
{
    public static class MotionSettings
    {
        public static PositionUpdateMode DefaultPositionUpdateMode { get; set; } = PositionUpdateMode.Discrete;

        public static bool ConserveAngularMomentum { get; set; }

        public static bool UseExtraExpansionForContinuousBoundingBoxes { get; set; }

        public static bool UseRk4AngularIntegration { get; set; }
    }
}
