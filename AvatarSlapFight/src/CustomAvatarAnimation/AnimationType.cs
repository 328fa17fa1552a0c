namespace CustomAvatarAnimation
{
    /// <summary>
    /// Animations the animated avatar can play.
    /// </summary>
    public enum AnimationType
    {
        Idle,
        Walk,
    }
}
