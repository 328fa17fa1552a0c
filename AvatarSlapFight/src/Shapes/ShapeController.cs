using Renderer;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BEPUphysics.Constraints;
using BEPUphysics.Constraints.TwoEntity;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AvatarSlapFight;
using BEPUphysics.Entities;
using Primitives3D;
using Renderer3D;
using BEPUphysics.SolverSystems;
using System.IO;
using Microsoft.Xna.Framework.Net;
using static Screens.SceneComponents;


namespace Shapes
{
    /// <summary>
    /// Base for every physical shape. It owns one or more physics entities, and m_entities[0] is
    /// the default part. Colour and scale changes set IsUpdatedProperties.
    /// </summary>
    public abstract class ShapeController
    {
       

        protected List<Entity> m_entities;       
        protected World m_world;
        protected List<GeometricPrimitive> m_drawItems;
        protected Color m_color;
        protected int m_RenderType;

        /// <summary>
        /// Part ids start at 1 because Player.WriteState sends 0 to mean "nothing held", so no part
        /// may ever get id 0.
        /// </summary>
        private static int entID = 1;
        protected ENT_TYPES m_objType;

        public abstract void Draw(TimeTracker gameTime, ShapeInstanceHandler handler);

        public ShapeController(AvatarSlapFight.World world) 
        {
            m_drawItems = new List<GeometricPrimitive>();
            m_entities = new List<Entity>();
            m_world = world;

            ScalesX = false;
            ScalesY = false;
            ScalesZ = false;
            // Alpha is fixed at 255, so every shape starts opaque. The type defaults to CUBE until
            // a subclass sets its own.
            m_color = new Color(RandomGen.GetRandInt(0, 255), RandomGen.GetRandInt(0, 255), RandomGen.GetRandInt(0, 255), 255);
            m_objType = ENT_TYPES.CUBE;
        }


        public ENT_TYPES ObjectType
        {
            get { return m_objType; }
        }


        public static int EntID
        {
            get { return entID; }
            set { entID = value; }
        }

        /// <summary>
        /// Throws if the shape has no entities yet.
        /// </summary>
        public virtual Entity GetDefaultPart()
        {
            return m_entities[0];
        }

        public List<Entity> GetEntities()
        {
            // Returns the live list, so changes made by the caller change this shape.
            return m_entities;
        }

        public virtual void Update(TimeTracker gameTime) { }

        public void ChangeColor(Color c)
        {
            m_color = c;
            IsUpdatedProperties = true;
        }

        public void ChangeMaterial(int i)
        {
            m_RenderType = i;
        }

        /// <summary>
        /// The cast throws unless Tag is null or a string. A "noDisplayObject" entity is skipped
        /// once and its tag is cleared, so a second call would draw it.
        /// </summary>
        protected void AddShapeToRender(Entity b, World sim)
        {
            //Does not draw entities that have meta information in the tag
            if ((string)b.Tag != "noDisplayObject")
            {
                sim.Game.ModelDrawer.Add(b);//First entity drawn automatically too
            }
            else
            {
                b.Tag = null;
            } 

           

            //Draws off the solver updates on the object
            foreach (EntitySolverUpdateable u in b.SolverUpdateables)
            {
                // The visibility of a constraint line is fixed by the constraint's active state at
                // the time of this call.
                var lin = sim.Game.ConstraintDrawer.Add(u);//Could be null!
                if (lin != null) lin.IsDrawing = u.IsActive;
            }
        }

        /// <summary>
        /// Virtual method called when an object is forcibly released by the player.
        /// </summary>
        /// <param name="e">The entity that was released.</param>
        public virtual void OnDrop(Entity e) { }
        /// <summary>
        /// Virtual method called when an object is forcibly grabbed by the player.
        /// </summary>
        /// <param name="e">The entity that was grabbed.</param>
        public virtual void OnGrab(Entity e) { }

        /// <summary>
        /// Registers parts with their entity ids with the World level dictionary of parts.
        /// </summary>
        public void AddShapes(Dictionary<Entity, ShapeController> dictionary, Dictionary<int, Entity> entityIDs, Dictionary<Entity, int> IDEntities, List<int> newCreationIds, List<Vector3> newCreationPos)
        {
            // Each part takes the next global id. Example: three parts with entID 5 get 5, 6 and
            // 7, leaving entID at 8. Dictionary.Add throws on a duplicate key, so a shape must be
            // registered only once. newCreationPos must be non-null whenever newCreationIds is.
            for (int i = 0; i < m_entities.Count; i++)
            {
                // super class operation to register PARTS (no parent structures) with game
                dictionary.Add(m_entities[i], this);
                entityIDs.Add(ShapeController.entID, m_entities[i]);
                IDEntities.Add(m_entities[i], ShapeController.entID);
                if (newCreationIds != null)
                {
                    newCreationIds.Add(ShapeController.entID);
                    newCreationPos.Add(m_entities[i].Position);
                }
                ShapeController.entID++;
            }
        }

        /// <summary>
        /// Boolean switch to determine if this shape can change X/Y/Z size
        /// </summary>
        public bool ScalesX
        {
            // The constructor sets all three switches to false; subclasses turn on the axes they
            // support.
            get;
            set;
        }

        public bool ScalesY
        {
            get;
            set;
        }
        public bool ScalesZ
        {
            get;
            set;
        }

        /// <summary>
        /// Called when the X-axis is supposed to change based on an input
        /// </summary>
        /// <param name="f">The scaling factor to change the size by</param>
        public virtual void ScaleX(float f)
        {
            IsUpdatedProperties = true;
        }

        public virtual void ScaleY(float f)
        {
            IsUpdatedProperties = true;
        }

        public virtual void ScaleZ(float f)
        {
            IsUpdatedProperties = true;
        }

        public virtual Vector3 GetScale()
        {
            // Shapes without their own scale report unit scale.
            return new Vector3(1, 1, 1);
        }

        public virtual void SetScale(Vector3 v)
        {
            IsUpdatedProperties = true;
        }

        /// <summary>
        /// Removes entities from the world, called when destroying object.
        /// </summary>
        public void Clean(World sim, Dictionary<Entity, ShapeController> dictionary)
        {
            for (int i = 0; i < m_entities.Count; i++)
            {
                // Constraints are removed before their entity.
                foreach (TwoEntityConstraint con in m_entities[i].Constraints)
                    sim.Space.Remove(con);
                sim.Space.Remove(m_entities[i]);
                dictionary.Remove(m_entities[i]);
            }
        }

        /// <summary>
        /// Writes the physical state of the object to the stream.
        /// Primitive would write the single entity that constitutes it.
        /// Multintentity shapes write every single entity.
        /// Order is not important.
        /// </summary>
        /// <param name="writer">The stream to write to</param>
        public void WriteState(BinaryWriter writer)
        {
            // Layout is one int type, then 13 floats per entity: position (3), orientation XYZW
            // (4), angular velocity (3), linear velocity (3). A sphere takes 4 + 52 = 56 bytes.
            // ReadState must use the same field order.
            writer.Write((int)ObjectType);
            for (int i = 0; i < m_entities.Count; i++)
            {
                writer.Write(m_entities[i].Position.X);
                writer.Write(m_entities[i].Position.Y);
                writer.Write(m_entities[i].Position.Z);

                writer.Write(m_entities[i].Orientation.X);
                writer.Write(m_entities[i].Orientation.Y);
                writer.Write(m_entities[i].Orientation.Z);
                writer.Write(m_entities[i].Orientation.W);

                writer.Write(m_entities[i].AngularVelocity.X);
                writer.Write(m_entities[i].AngularVelocity.Y);
                writer.Write(m_entities[i].AngularVelocity.Z);

                writer.Write(m_entities[i].LinearVelocity.X);
                writer.Write(m_entities[i].LinearVelocity.Y);
                writer.Write(m_entities[i].LinearVelocity.Z);
            }
        }

        /// <summary>
        /// Reads the physical state of the object from the stream.
        /// Primitive would write the single entity that constitutes it.
        /// Multintentity shapes write every single entity.
        /// Order of which this is called must match the order of WriteState for creation objects
        /// or for those objects that have been selected and are in the world.
        /// This function does not update the selected bool.
        /// </summary>
        /// <param name="reader">The stream to read from</param>
        public void ReadState(BinaryReader reader)
        {
            // The leading type int is not read here, so the caller must already have consumed it.
            // The loop runs over the local entity count, so both machines must build the shape
            // with the same number of parts.
            for (int i = 0; i < m_entities.Count; i++)
            {
                m_entities[i].Position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

                m_entities[i].Orientation = new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

                m_entities[i].AngularVelocity = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

                m_entities[i].LinearVelocity = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            }
        }

        public bool IsUpdatedProperties 
        {
            get;set;
        }

        /// <summary>
        /// Writes nothing and only clears the flag. ReadChangedProperties therefore reads nothing,
        /// and the two must change together.
        /// </summary>
        public void WriteChangedProperties(PacketWriter writer)
        {
            IsUpdatedProperties = false;
        }

        public void ReadChangedProperties(PacketReader reader)
        {
        }
    }
}
