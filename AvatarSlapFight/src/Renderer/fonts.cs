namespace Renderer
{
    /// <summary>
    /// The fonts text can be drawn with. SceneRenderer gives each one a typeface and pixel size.
    /// MenuFont and menuFont are two different fonts.
    /// </summary>
#pragma warning disable CS8981 // the callers spell the type in lower case
    public enum fonts
    {
        Arial,
        ConstructionFont,
        MenuFont,
        menuFont,
        Nevis36,
        Nevis72,
        Outlined,
        TextBox
    }
}
