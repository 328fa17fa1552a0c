// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.AvatarDescription: the description of a gamer's avatar.
// XNA fetched it from Xbox LIVE asynchronously (BeginGetFromGamer/EndGetFromGamer). There is no avatar service here, so
// FromGamer hands a description back at once; its body type is derived from the gamertag, so a gamer keeps the same
// avatar from run to run. Only the body type is described, since nothing else of the avatar is drawn.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class AvatarDescription
    {
        AvatarDescription(AvatarBodyType bodyType)
        {
            BodyType = bodyType;
        }

        public AvatarBodyType BodyType { get; private set; }

        /// <summary>Always true: the stand-in's descriptions are complete when handed out.</summary>
        public bool IsValid
        {
            get { return true; }
        }

        /// <summary>
        /// The avatar of the given gamer; with no gamer (nobody signed in) the default male avatar.
        /// </summary>
        public static AvatarDescription FromGamer(Gamer gamer)
        {
            if (gamer == null)
                return new AvatarDescription(AvatarBodyType.Male);

            int sum = 0;
            foreach (char c in gamer.Gamertag)
                sum += c;
            return new AvatarDescription(sum % 2 == 0 ? AvatarBodyType.Male : AvatarBodyType.Female);
        }
    }
}
