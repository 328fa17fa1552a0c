using XNAnimation;
using XNAnimation.Controllers;
using Microsoft.Xna.Framework;
using Renderer3D.DebugShapeRenderer;

namespace Controllers
{
}
