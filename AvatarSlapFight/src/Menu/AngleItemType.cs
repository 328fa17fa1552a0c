/*
 * Lists two angle item kinds for menus: controller and timer.
 */
namespace Menu
{
    public enum AngleItemType
    {
        CONTROLLER,
        TIMER
    }
}
