using Microsoft.Xna.Framework;

namespace Controllers
{
}
