/*
 * Menu container that begins with a single Add New button. Each press appends another
 * AngleAdjustmentTool bound to the same joint controller, in controller mode or timer mode
 * according to the type given. Any other type leaves the container with no items.
 */
using Renderer;
using Controllers;
using Menu.Tools;
using Microsoft.Xna.Framework;

namespace Menu
{
    public class AngleItemContainer : SelItemContainer
    {
        private BaseJointController m_jointController;
        public AngleItemContainer(BaseJointController c, AngleItemType t)
        {
            this.m_jointController = c;
            if (t == AngleItemType.CONTROLLER)
            {
                AddItem(new ButtonItem("Add New" , new ButtonItem.ButtonAction(AddNewControllerItem)));
            }
            else if (t == AngleItemType.TIMER)
            {
                AddItem(new ButtonItem("Add New", new ButtonItem.ButtonAction(AddNewTimerItem)));
            }
        }
        /// <summary>
        /// Input and drawing are handled by the base container unchanged.
        /// </summary>
        public override void HandleInput(TimeTracker gameTime)
        {
            base.HandleInput(gameTime);
        }
        public override void Draw(TimeTracker gameTime, Vector2 pos)
        {
            base.Draw(gameTime, pos);
        }

        public void AddNewControllerItem()
        {
            AddItem(new AngleAdjustmentTool(true, m_jointController));
        }
        public void AddNewTimerItem()
        {
            AddItem(new AngleAdjustmentTool(false, m_jointController));
        }
    }
}
