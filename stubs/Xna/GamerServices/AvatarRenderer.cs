// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.AvatarRenderer: the Xbox avatar renderer. It is a
// plain stand-in, not a rebuilt renderer: it is loaded at once and Draw draws nothing (as XNA's own Windows build did),
// but it gives a bind-pose skeleton, so code can place and size things by the avatar's bones.
// The skeleton is a plausible humanoid in XNA's avatar units (metres, about 1.7 tall): the root lies between the feet
// at y = 0, the avatar faces +Z and its left side is +X, and in the bind pose the arms are held straight out sideways.
// The 71 bones keep XNA's ids (see AvatarBone); extra bones that nothing here moves (face, and most of the hand and
// toe joints) sit at or near their parent.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class AvatarRenderer
    {
        /// <summary>Number of bones in the avatar skeleton.</summary>
        public const int BoneCount = 71;

        ReadOnlyCollection<Matrix> m_bindPose;
        ReadOnlyCollection<int> m_parentBones;

        public AvatarRenderer(AvatarDescription avatarDescription)
        {
            int[] parents = new int[BoneCount];
            Vector3[] positions = new Vector3[BoneCount];

            // Bones not placed below are extra bones that sit at their parent.
            SetBone(parents, positions, 0, -1, Vector3.Zero);
            SetBone(parents, positions, (int)AvatarBone.BackLower, 0, new Vector3(0, 0.92f, 0));
            SetBone(parents, positions, 4, 1, positions[1]);
            SetBone(parents, positions, (int)AvatarBone.BackUpper, 1, new Vector3(0, 1.12f, 0));
            SetBone(parents, positions, 7, 5, positions[5]);
            SetBone(parents, positions, 9, 5, new Vector3(0, 1.24f, 0));     // upper chest: holds the collars and neck
            SetBone(parents, positions, 10, 5, positions[5]);
            SetBone(parents, positions, 13, 9, positions[9]);
            SetBone(parents, positions, (int)AvatarBone.Neck, 9, new Vector3(0, 1.36f, 0));
            SetBone(parents, positions, 17, 14, positions[14]);
            SetBone(parents, positions, 18, 14, positions[14]);
            SetBone(parents, positions, (int)AvatarBone.Head, 14, new Vector3(0, 1.44f, 0));   // head top near 1.7
            SetBone(parents, positions, 24, 19, positions[19]);
            for (int face = 29; face <= 32; face++)
                SetBone(parents, positions, face, 19, positions[19]);

            // Legs: hip, knee, ankle, toe.
            SetPair(parents, positions, 2, 3, 1, 1, new Vector3(0.12f, 0.77f, 0));
            SetPair(parents, positions, 6, 8, 2, 3, new Vector3(0.12f, 0.40f, 0));
            SetPair(parents, positions, 11, 15, 6, 8, new Vector3(0.12f, 0.08f, 0));
            SetPair(parents, positions, 21, 23, 11, 15, new Vector3(0.12f, 0.02f, 0.12f));

            // Arms: collar, shoulder, elbow, wrist, straight out along X.
            SetPair(parents, positions, 12, 16, 9, 9, new Vector3(0.07f, 1.30f, 0));
            SetPair(parents, positions, 20, 22, 12, 16, new Vector3(0.18f, 1.30f, 0));
            SetPair(parents, positions, 26, 27, 20, 22, new Vector3(0.18f, 1.30f, 0));
            SetPair(parents, positions, 25, 28, 20, 22, new Vector3(0.43f, 1.30f, 0));
            SetPair(parents, positions, 34, 35, 25, 28, new Vector3(0.43f, 1.30f, 0));
            SetPair(parents, positions, 33, 36, 25, 28, new Vector3(0.65f, 1.30f, 0));

            // Hands: index, middle, ring, small finger, prop, special, thumb (37-43 left, 44-50 right),
            // then their second (51-60) and third (61-70) joints.
            Vector3[] fingers =
            {
                new Vector3(0.76f, 1.30f, 0.025f), new Vector3(0.77f, 1.30f, 0), new Vector3(0.76f, 1.30f, -0.02f),
                new Vector3(0.745f, 1.30f, -0.04f), new Vector3(0.70f, 1.22f, 0), new Vector3(0.70f, 1.26f, 0),
                new Vector3(0.69f, 1.29f, 0.04f)
            };
            for (int i = 0; i < fingers.Length; i++)
                SetPair(parents, positions, 37 + i, 44 + i, 33, 36, fingers[i]);
            // Joints follow the index, middle, ring, small finger and thumb (not the prop and special bones).
            int[] jointed = { 0, 1, 2, 3, 6 };
            for (int i = 0; i < jointed.Length; i++)
            {
                int left = 37 + jointed[i], right = 44 + jointed[i];
                Vector3 step = jointed[i] == 6 ? new Vector3(0.02f, 0, 0.01f) : new Vector3(0.025f, 0, 0);
                SetPair(parents, positions, 51 + i, 56 + i, left, right, positions[left] + step);
                SetPair(parents, positions, 61 + i, 66 + i, 51 + i, 56 + i, positions[left] + step * 2);
            }

            List<Matrix> bindPose = new List<Matrix>(BoneCount);
            for (int i = 0; i < BoneCount; i++)
            {
                Vector3 parentPosition = parents[i] < 0 ? Vector3.Zero : positions[parents[i]];
                bindPose.Add(Matrix.CreateTranslation(positions[i] - parentPosition));
            }
            m_bindPose = new ReadOnlyCollection<Matrix>(bindPose);
            m_parentBones = new ReadOnlyCollection<int>(parents);

            World = Matrix.Identity;
            View = Matrix.Identity;
            Projection = Matrix.Identity;
        }

        static void SetBone(int[] parents, Vector3[] positions, int bone, int parent, Vector3 position)
        {
            parents[bone] = parent;
            positions[bone] = position;
        }

        /// <summary>
        /// Places a left bone at leftPosition and its right counterpart mirrored across X.
        /// </summary>
        static void SetPair(int[] parents, Vector3[] positions, int left, int right, int leftParent, int rightParent, Vector3 leftPosition)
        {
            SetBone(parents, positions, left, leftParent, leftPosition);
            SetBone(parents, positions, right, rightParent, new Vector3(-leftPosition.X, leftPosition.Y, leftPosition.Z));
        }

        /// <summary>The stand-in needs no loading: true from the start.</summary>
        public bool IsLoaded
        {
            get { return true; }
        }

        /// <summary>Bind-pose transform of each bone, relative to its parent bone.</summary>
        public ReadOnlyCollection<Matrix> BindPose
        {
            get { return m_bindPose; }
        }

        /// <summary>Parent of each bone (-1 for the root); a parent always has a lower index.</summary>
        public ReadOnlyCollection<int> ParentBones
        {
            get { return m_parentBones; }
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }

        /// <summary>
        /// Draws nothing: there is no avatar model to draw.
        /// </summary>
        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
        }
    }
}
