/*
 * Menu for editing one joint controller: a mode choice and a tension slider, plus, in angle mode,
 * two angle containers for button-driven and timer-driven actions. Choices are held in fields
 * while the menu is open and are written to the controller only when ApplyChanges is called.
 * Meanwhile the controller itself is switched to ANGLE mode at tension 1000. The screen reports
 * IsDone when B is pressed or the container is left.
 */
using Renderer;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Controllers;
using Menu.Tools;

namespace Menu
{
    public class JointOptionsScreen
    {
        private SelItemContainer m_container;

        private int m_iMode;
        private float m_fTension;
        private BaseJointController m_jointController;
        private AngleItemContainer m_ControllerItems;
        private AngleItemContainer m_TimerItems;

        private bool m_bIsDone;
        public JointOptionsScreen(BaseJointController c)
        {
            m_jointController = c;
            m_container = new SelItemContainer();
            // Captured before the controller is forced to ANGLE below, so ApplyChanges restores
            // the original mode unless the user picks another.
            m_iMode = (int)c.JointsMode;

            List<String> menuItem = new List<String>();
            menuItem.Add("NONE");
            menuItem.Add("ANGLE");
            menuItem.Add("SPIN");

            // The option index 0, 1 or 2 goes to ChangeMode and is stored as a JOINT_MODE value,
            // so this order must match the enum.
            m_container.AddItem(new MultiSelection(menuItem, ChangeMode));
            m_container.AddItem(new SliderItem("Tension", this.ChangeTension, 0, 2000, 400, m_jointController.Tension));

            //If the speedController is in a state where the mode is already set, 
            //we need to trigger events so that all is the way it should be
            m_container.IsInside = true;
            // Seeds m_fTension with the current tension, so ApplyChanges keeps it if the slider is
            // never moved.
            ChangeTension(m_jointController.Tension);

            m_jointController.JointsMode = JOINT_MODE.ANGLE;
            m_jointController.Tension = 1000.0f;
          
            m_bIsDone = false;
        }
        
        /// <summary>
        /// Only reports completion; it does not apply any changes.
        /// </summary>
        public bool IsDone { get { return m_bIsDone || !m_container.IsInside; }}

        /// <summary>
        /// Writes mode and tension back, then adds one controller action per button tool and one
        /// timer action per timer tool, each running from a zero vector to the tool's goal.
        /// </summary>
        public void ApplyChanges()
        {
            m_jointController.JointsMode = (JOINT_MODE)m_iMode;
            m_jointController.Tension = m_fTension;
            if (m_ControllerItems != null)
            {
                List<SelMenuItem> items = m_ControllerItems.MenuItems;
                for (int i = 0; i < items.Count; ++i)
                {
                    if (items[i] is AngleAdjustmentTool)
                    {
                        int buttonIndex = ((AngleAdjustmentTool)items[i]).GetControlItem();
                        Vector3 goalVal = ((AngleAdjustmentTool)items[i]).GetGoal();
                        // The choice 0..3 is the button A, B, X or Y.
                        m_jointController.AddControllerAction(new CONTROL_TYPES[] { CONTROL_TYPES.A, CONTROL_TYPES.B, CONTROL_TYPES.X, CONTROL_TYPES.Y }[buttonIndex], Vector3.Zero, goalVal);
                    }
                }
            }
            if (m_TimerItems != null)
            {
                List<SelMenuItem> items = m_TimerItems.MenuItems;
                for (int i = 0; i < items.Count; ++i)
                {
                    if (items[i] is AngleAdjustmentTool)
                    {
                       
                        // For timer tools the control item value is used as the time offset.
                        int timeOffset = ((AngleAdjustmentTool)items[i]).GetControlItem();
                        Vector3 goalVal = ((AngleAdjustmentTool)items[i]).GetGoal();
                        m_jointController.AddTimerAction(timeOffset, Vector3.Zero, goalVal);
                    }
                }
            }



        }

    
        public void Draw(TimeTracker gameTime)
        {
            m_container.Draw(gameTime, Renderer.SceneRenderer.GetCameraPosition() - new Vector2(300, 300));
        }

        public void Update(TimeTracker gameTime)
        {
        }

        public void HandleInput(TimeTracker gameTime)
        {
            this.m_container.HandleInput(gameTime);
            if (ControlManager.PressedButton(ControlManager.ActiveMenuIndex, Microsoft.Xna.Framework.Input.Buttons.B))
            {
                m_bIsDone = true;
            }

        }


        public void ChangeMode(int i)
        {
            // The two angle containers are always added together at the end, so removing the last
            // two items drops both before a new pair is added.
            if (m_container.MenuItems.Last() is AngleItemContainer)
            {
                m_container.MenuItems.RemoveAt(m_container.MenuItems.Count-1);
                m_container.MenuItems.RemoveAt(m_container.MenuItems.Count-1);
            }

            m_iMode = i;
            if (m_iMode == (int)JOINT_MODE.ANGLE)
            {
                m_ControllerItems = new AngleItemContainer(m_jointController,AngleItemType.CONTROLLER);
                m_container.AddItem(m_ControllerItems);
                m_TimerItems = new AngleItemContainer(m_jointController, AngleItemType.TIMER);
                m_container.AddItem(m_TimerItems);
            }
        }
        
        public void ChangeTension(float f)
        {
            m_fTension = f;
        }


        
        
    }
}
