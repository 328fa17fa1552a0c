// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.AvatarBone (Microsoft.Xna.Framework.Avatar.dll): the
// ids of the avatar skeleton's bones. Only the bones the game and its avatar library use are named; each keeps XNA's
// numeric value, the bone's index in the skeleton. The skeleton has 71 bones (AvatarRenderer.BoneCount);
// the unnamed ids are the extra (face, toe, finger-joint, prop) bones.
namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarBone
    {
        Root = 0,
        BackLower = 1,
        HipLeft = 2,
        HipRight = 3,
        BackUpper = 5,
        KneeLeft = 6,
        KneeRight = 8,
        AnkleLeft = 11,
        CollarLeft = 12,
        Neck = 14,
        AnkleRight = 15,
        CollarRight = 16,
        Head = 19,
        ShoulderLeft = 20,
        ShoulderRight = 22,
        ElbowLeft = 25,
        ElbowRight = 28,
        WristLeft = 33,
        WristRight = 36,
        FingerMiddleLeft = 38,
        FingerMiddleRight = 45,
    }
}
