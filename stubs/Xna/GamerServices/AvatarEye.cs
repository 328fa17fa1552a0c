// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.AvatarEye: eye animations of an AvatarExpression.
// Only a few of XNA's members are kept; nothing depends on their numeric values.
namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarEye
    {
        Neutral,
        Sad,
        Angry,
        Confused,
        Laughing,
        Shocked,
        Happy,
        Blink,
    }
}
