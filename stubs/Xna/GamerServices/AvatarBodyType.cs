// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.AvatarBodyType: the avatar's body type.
namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarBodyType
    {
        Female = 0,
        Male = 1,
    }
}
