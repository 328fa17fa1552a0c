// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices Gamer, SignedInGamer and GamerCollection<T>: a plain
// sign-in stand-in. One local gamer is always signed in; its gamertag is the OS user name.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        static readonly GamerCollection<SignedInGamer> s_signedIn =
            new GamerCollection<SignedInGamer>(new List<SignedInGamer> { new SignedInGamer(Environment.UserName) });

        protected Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public string Gamertag { get; private set; }

        public string DisplayName
        {
            get { return Gamertag; }
        }

        public static GamerCollection<SignedInGamer> SignedInGamers
        {
            get { return s_signedIn; }
        }

        public override string ToString()
        {
            return Gamertag;
        }
    }

    public sealed class SignedInGamer : Gamer
    {
        internal SignedInGamer(string gamertag) : base(gamertag)
        {
        }
    }

    public sealed class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> list) : base(list)
        {
        }
    }
}
