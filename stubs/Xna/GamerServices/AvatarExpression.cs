// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.AvatarExpression: the facial expression handed to
// AvatarRenderer.Draw (eyes and mouth; XNA's eyebrows are left out because nothing sets them).
namespace Microsoft.Xna.Framework.GamerServices
{
    public struct AvatarExpression
    {
        public AvatarEye LeftEye { get; set; }
        public AvatarEye RightEye { get; set; }
        public AvatarMouth Mouth { get; set; }
    }
}
