/*
 * Base for a shape built from physics entities. Subclasses fill m_entities, whose first entry is
 * the default part, and may override the update, draw, grab, drop and scaling hooks.
 * AddShapeToRender hooks an entity and its constraints into the game's drawers. AddShapes maps
 * every entity back to this controller for lookups, and Clean removes them from the space and from
 * that map again.
 */
using System.Collections.Generic;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework;
using Primitives3D;
using AvatarSlapFight;
using BEPUphysics.Constraints;
using BEPUphysicsDrawer.Lines;
using BEPUphysics.Constraints.TwoEntity;

namespace Shapes
{
    public abstract class ShapeController
    {
        protected List<Entity> m_entities;

        protected World m_world;
        protected List<GeometricPrimitive> m_drawItems;
        protected Color m_color;
        public ShapeController(World world)
        {
            m_drawItems = new List<GeometricPrimitive>();
            m_entities = new List<Entity>();
            m_world = world;
            ScalesX = false;
            ScalesY = false;
            m_color = new Color(RandomGen.GetRandInt(0, 255), RandomGen.GetRandInt(0, 255), RandomGen.GetRandInt(0, 255), 255);
        }

        public virtual Entity GetDefaultPart()
        {
            return m_entities[0];
        }

        public virtual void Update(TimeTracker gameTime)
        {

        }

        public virtual void Draw(TimeTracker gameTime)
        {

        }

        public void ChangeColor(Color c)
        {
            m_color = c;
        }

        protected void AddShapeToRender(Entity b, World sim)
        {
            // An entity tagged "noDisplayObject" skips the model drawer, and its tag is cleared.
            if (((string)b.Tag) != "noDisplayObject")
                sim.Game.ModelDrawer.Add(b);
            else
                b.Tag = null;
            foreach (EntitySolverUpdateable updateable in b.SolverUpdateables)
            {
                // Each solver updateable on the entity gets a line display, visible only while the
                // updateable is active; the drawer may return null, in which case nothing is set.
                LineDisplayObjectBase line = sim.Game.ConstraintDrawer.Add(updateable);
                if(line != null)
                    line.IsDrawing = updateable.IsActive;
            }
        }
        public virtual void OnDrop(Entity e)
        {

        }

        
        public virtual void OnGrab(Entity e)
        {

        }

        public void AddShapes(Dictionary<Entity, ShapeController> dictionary)
        {
            // Dictionary.Add throws if an entity is already mapped, so each shape can be added
            // only once.
            for (int i = 0; i < m_entities.Count; i++)
                dictionary.Add(m_entities[i], this);
        }

        public bool ScalesX { get; set; }

        public bool ScalesY { get; set; }

        public virtual void ScaleX(float f) { }

        public virtual void ScaleY(float f) { }

        public void Clean(World sim, Dictionary<Entity, ShapeController> dictionary)
        {
            for (int i = 0; i < m_entities.Count; i++)
            {
                // Constraints are removed before their entity, each read as a two-entity
                // constraint.
                foreach (TwoEntityConstraint s in m_entities[i].Constraints)
                {
                    sim.Space.Remove(s);
                }
                sim.Space.Remove(m_entities[i]);
                dictionary.Remove(m_entities[i]);
            }
        }
    }
}
