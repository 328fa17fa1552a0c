// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.AvatarMouth: mouth animations of an AvatarExpression.
// Only a few of XNA's members are kept; nothing depends on their numeric values.
namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarMouth
    {
        Neutral,
        Sad,
        Angry,
        Confused,
        Laughing,
        Shocked,
        Happy,
    }
}
