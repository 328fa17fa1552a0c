/*
 * Any parameterless method returning void fits this menu action delegate.
 */
namespace Screens
{
    public delegate void MenuAction();
}
