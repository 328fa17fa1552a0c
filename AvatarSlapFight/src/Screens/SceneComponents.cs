/*
 * Keeps a scene's physics shapes, joints and welds, and gives each entity and joint an integer ID
 * that save files and network packets use. Shapes are built through GenerateBlock, which registers
 * every entity in two mirrored ID dictionaries. RemoveShape and RemoveJoint undo that
 * registration, so the maps, the ownership tracker and the physics space stay in step. Update and
 * Draw run each frame: Draw hands every shape the instance handler for its type, then draws the
 * handlers. The Has*Data flags mark packet sections waiting to be sent; each Write* method emits
 * its section and clears its flag, and the matching Read* method parses that layout. Level
 * builders place mostly kinematic cubes and targets, and SaveData and LoadData write and read a
 * binary record of every shape and entity state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BEPUphysics.Entities;
using BEPUphysics.Entities.Prefabs;
using BEPUphysics;
using Renderer;
using Primitives3D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;
using System.IO;
using BEPUphysics.Constraints.SolverGroups;
using BEPUphysics.CollisionShapes;
using Avatar;
using Shapes;
using Controllers;
using Renderer3D;

namespace Screens
{
    /// <summary>
    /// Built per GameScreen and reads the screen's World in the constructor, so that World and its
    /// ground box must exist before an instance is created.
    /// </summary>
    public class SceneComponents
    {
        /// <summary>
        /// Supplies the graphics device, camera, physics Space and Ground entity used by nearly
        /// every method below.
        /// </summary>
        AvatarSlapFight.World m_sim;

        /// <summary>
        /// Drawn each frame with m_groundMatrix to show the physics ground box.
        /// </summary>
        CubePrimitive m_groundPrim;
        SpherePrimitive m_lightPrim;

        /// <summary>
        /// Computed once in the constructor from the ground box's size and world transform, so
        /// later changes to the ground are not reflected in drawing.
        /// </summary>
        Matrix m_groundMatrix;
        Matrix m_lightMatrix;

        /// <summary>
        /// The numeric value of each member matters: it indexes m_instanceHandlers, and it is
        /// written as a byte in save files and creation packets. Reordering or inserting members
        /// changes what stored and received data means. MAX_TYPE is the count of real types and the
        /// bound that ReadCreationData checks.
        /// </summary>
        public enum ENT_TYPES
        {
            CUBE,
            CYLINDER, 
            CONE,
            CAPSULE,
            SPHERE,
            DOLL,
            WHEEL_SMALL,
            ROCKET,
            TARGET,
            MAX_TYPE
        };

        /// <summary>
        /// Shapes in creation order. Many builders call m_shapes.Last() right after GenerateBlock,
        /// which works because GenerateBlock appends the new shape before returning.
        /// </summary>
        List<ShapeController> m_shapes;
        /// <summary>
        /// Maps each entity to the shape that owns it. AddShapes fills it and Clean is handed it on
        /// removal.
        /// </summary>
        Dictionary<Entity, ShapeController> m_shapeMap;

        /// <summary>
        /// Mirrored with m_IDentities; every add or remove must touch both, as RemoveShape does, or
        /// ID lookups in packets and saves will disagree.
        /// </summary>
        Dictionary<int, Entity> m_entityIDs;
        Dictionary<Entity, int> m_IDentities;

        /// <summary>
        /// Joint IDs come from the same ShapeController.EntID counter as entity IDs, so an ID names
        /// either an entity or a joint. That is why packet readers and ReadCreationData check both
        /// m_entityIDs and m_jointIDs.
        /// </summary>
        List<BaseJointController> m_joints;
        Dictionary<int, BaseJointController> m_jointIDs;
        Dictionary<BaseJointController, int> m_IDjoints;

        /// <summary>
        /// Set by Update when the ownership manager reports updates, and cleared by
        /// WriteObjectData.
        /// </summary>
        public bool HasObjectData { get; set; }

        /// <summary>
        /// Set by RequestLock on a client and by ReadLockData on the host; cleared by
        /// WriteLockData.
        /// </summary>
        public bool HasLockData { get; set; }
        /// <summary>
        /// Set by GenerateBlock for locally created shapes and cleared by WriteCreationData.
        /// </summary>
        public bool HasCreationData { get; set; }
        /// <summary>
        /// Set by Update when the ownership manager reports owned edited properties, and cleared by
        /// WriteObjPropertyData.
        /// </summary>
        public bool HasObjPropertyData { get; set; }
        public bool HasObjectOwnershipData { get; set; }

        /// <summary>
        /// Parallel with m_newCreationPos: index i of one belongs with index i of the other, and
        /// WriteCreationData writes them as pairs. AddShapes fills them for local creations only.
        /// </summary>
        List<int> m_newCreationIDs;
        List<Vector3> m_newCreationPos;

        public bool IsNetworked { get; set; }
        public bool IsHost { get; set; }

        AvatarHandler m_playerAvatar;

        ObjectLockManager m_lockManager;
        ObjectOwnershipData m_ownershipManager;
        /// <summary>
        /// Gets one entry per locally created shape, while the ID and position lists get whatever
        /// AddShapes appends for that shape's entities.
        /// </summary>
        List<ENT_TYPES> m_creationType;

        /// <summary>
        /// Set by ReleaseLocks; the next client lock packet then carries 0, the release marker,
        /// instead of m_iRequestedLock. WriteLockData resets it.
        /// </summary>
        bool m_bReleaseLocks;
        /// <summary>
        /// The last ID passed to RequestLock; ReadLockData compares grant and deny entries against
        /// it.
        /// </summary>
        int m_iRequestedLock;

        /// <summary>
        /// Scratch list reused by RequestLock, GetRelevantConnectedIds and ReadCreationData. Each
        /// call overwrites it, so a list returned by GetRelevantConnectedIds is only valid until
        /// the next of those calls.
        /// </summary>
        List<int> quickList;

        GameScreen m_screen;

        /// <summary>
        /// Welds are tracked apart from m_joints. They get no IDs and are neither saved nor sent in
        /// packets here.
        /// </summary>
        List<WeldJoint> m_welds;

        /// <summary>
        /// Start as gray floor and sky blue; LoadData replaces both with colours taken from a
        /// palette texture.
        /// </summary>
        Color m_floorColor;
        Color m_skyColor;

        /// <summary>
        /// One entry per ENT_TYPES value below MAX_TYPE, indexed by that value; Draw uses
        /// (int)ObjectType as the index.
        /// </summary>
        List<ShapeInstanceHandler> m_instanceHandlers;
        /// <summary>
        /// Walks the enum in numeric order and adds exactly one entry per value. That keeps list
        /// index equal to enum value and makes Count equal MAX_TYPE (nine entries).
        /// </summary>
        private void CreateInstanceHandlers()
        {
            m_instanceHandlers = new List<ShapeInstanceHandler>();

            for (int i = 0; i < (int)ENT_TYPES.MAX_TYPE; i++)
            {
                ENT_TYPES curType = (ENT_TYPES)i;
                switch (curType)
                {
                    case ENT_TYPES.CUBE:
                        m_instanceHandlers.Add(new ShapeInstanceHandler(0, new CubePrimitive(m_sim.Game.GraphicsDevice)));
                        break;
                    case ENT_TYPES.CONE:
                        m_instanceHandlers.Add(new ShapeInstanceHandler(0, new ConePrimitive(m_sim.Game.GraphicsDevice)));
                        break;
                    case ENT_TYPES.CAPSULE:
                        m_instanceHandlers.Add(new ShapeInstanceHandler(0, new PillPrimitive(m_sim.Game.GraphicsDevice)));
                        break;
                    case ENT_TYPES.CYLINDER:
                        m_instanceHandlers.Add(new ShapeInstanceHandler(0, new CylinderPrimitive(m_sim.Game.GraphicsDevice)));
                        break;
                    case ENT_TYPES.SPHERE:
                        m_instanceHandlers.Add(new ShapeInstanceHandler(0, new SpherePrimitive(m_sim.Game.GraphicsDevice)));
                        break;
                    case ENT_TYPES.DOLL:
                        // Dolls get no instanced mesh. Draw skips null handlers and passes null to
                        // a doll's own Draw.
                        m_instanceHandlers.Add(null);
                        break;
                    case ENT_TYPES.WHEEL_SMALL:
                        // Wheels reuse the cylinder mesh, rockets the pill mesh and targets the
                        // sphere mesh; each type still gets its own handler, so instances are
                        // batched per type rather than per mesh.
                        m_instanceHandlers.Add(new ShapeInstanceHandler(0, new CylinderPrimitive(m_sim.Game.GraphicsDevice)));
                        break;
                    case ENT_TYPES.ROCKET:
                        m_instanceHandlers.Add(new ShapeInstanceHandler(0, new PillPrimitive(m_sim.Game.GraphicsDevice)));
                        break;
                    case ENT_TYPES.TARGET:
                        m_instanceHandlers.Add(new ShapeInstanceHandler(0, new SpherePrimitive(m_sim.Game.GraphicsDevice)));
                        break;
                }
            }
        }

        /// <summary>
        /// m_sim must be assigned before the primitives and instance handlers are built, because
        /// they all take m_sim.Game.GraphicsDevice.
        /// </summary>
        public SceneComponents(GameScreen screen, AvatarHandler playerAvatar)
        {
            m_floorColor = Color.Gray;
            m_skyColor = Color.SkyBlue;

            m_screen = screen;

            quickList = new List<int>();

            m_sim = screen.World;

            m_groundPrim = new CubePrimitive(m_sim.Game.GraphicsDevice);
            m_lightPrim = new SpherePrimitive(m_sim.Game.GraphicsDevice);

            // Casts the ground to Box, so a non-Box ground throws InvalidCastException here. The
            // primitive is scaled to the box's width, height and length first, then multiplied by
            // the ground's world transform, so scaling happens in local space before rotation and
            // translation.
            m_groundMatrix = Matrix.CreateScale(((Box)m_sim.Ground).Width, 
                ((Box)m_sim.Ground).Height, ((Box)m_sim.Ground).Length);
            m_groundMatrix *= m_sim.Ground.WorldTransform;

            m_lightMatrix = Matrix.CreateScale(1);
            // The light sphere is placed at (0, 30, 100) at unit scale.
            m_lightMatrix *= Matrix.CreateTranslation(0, 30, 100);

            m_shapes = new List<ShapeController>();
            m_shapeMap = new Dictionary<Entity, ShapeController>();

            m_entityIDs = new Dictionary<int, Entity>();
            m_IDentities = new Dictionary<Entity, int>();

            m_joints = new List<BaseJointController>();
            m_jointIDs = new Dictionary<int, BaseJointController>();
            m_IDjoints = new Dictionary<BaseJointController, int>();
            m_newCreationIDs = new List<int>();
            m_newCreationPos = new List<Vector3>();

            m_playerAvatar = playerAvatar;

            m_lockManager = new ObjectLockManager();
            m_ownershipManager = new ObjectOwnershipData(screen);
            m_creationType = new List<ENT_TYPES>();
      
            m_welds = new List<WeldJoint>();

            CreateInstanceHandlers();
        }

        /// <summary>
        /// Updates shapes, then joints, then the ownership manager. The two flags are only ever set
        /// true here; the matching Write* methods clear them after sending.
        /// </summary>
        public void Update(TimeTracker gameTime)
        {
            for (int s = 0; s < m_shapes.Count; s++)
            {
                m_shapes[s].Update(gameTime);
            }

            for (int j = 0; j < m_joints.Count; j++)
            {
                m_joints[j].Update(gameTime);
            }

            m_ownershipManager.Update(gameTime);
            if (m_ownershipManager.GetOwnershipUpdates().Count > 0)
                HasObjectData = true;

            if (m_ownershipManager.GetOwnedEditedProperties().Count > 0)
                HasObjPropertyData = true;
        }

        /// <summary>
        /// Draws the ground first. It then calls ClearList on every non-null handler, lets each
        /// shape feed the handler for its type, and draws the handlers only after every shape has
        /// been visited. Joints are drawn last.
        /// </summary>
        public void Draw(TimeTracker gameTime)
        {
            m_groundPrim.Draw(m_groundMatrix, m_sim.Game.Camera.ViewMatrix, m_sim.Game.Camera.ProjectionMatrix, 
                m_floorColor, 1, m_sim.Game.Camera.Position);

            // draw shapes
            for (int i = 0; i < m_instanceHandlers.Count; i++)
            {
                if (m_instanceHandlers[i] != null)
                    m_instanceHandlers[i].ClearList();
            }

            for (int s = 0; s < m_shapes.Count; s++)
            {
                // ObjectType must be below MAX_TYPE, or the list index throws
                // ArgumentOutOfRangeException.
                m_shapes[s].Draw(gameTime, m_instanceHandlers[(int)m_shapes[s].ObjectType]);
            }

            for (int i = 0; i < m_instanceHandlers.Count; i++)
            {
                if (m_instanceHandlers[i] != null)
                    m_instanceHandlers[i].Draw(null , m_sim.Game.Camera.ViewMatrix, m_sim.Game.Camera.ProjectionMatrix);
            }

            for (int j = 0; j < m_joints.Count; j++)
            {
                m_joints[j].Draw(gameTime);
            }
        }

        /// <summary>
        /// Returns -1 for any entity without an ID, such as the ground. Remotely created and level
        /// shapes do get IDs, because GenerateBlock registers them as well.
        /// </summary>
        public int GetEntityID(Entity e)
        {
            if (m_IDentities.ContainsKey(e))
                return m_IDentities[e];
            return -1;
        }

        /// <summary>
        /// True only for entity IDs; a joint ID returns false even though it comes from the same
        /// counter.
        /// </summary>
        public bool IsEntity(int i)
        {
            return m_entityIDs.ContainsKey(i);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown ID; check IsEntity first. GetJoint and
        /// GetShape behave the same way for unknown keys.
        /// </summary>
        public Entity GetEntity(int i)
        {
            return m_entityIDs[i];
        }

        public BaseJointController GetJoint(int i)
        {
            return m_jointIDs[i];
        }
        public int GetJointID(BaseJointController j)
        {
            if (m_IDjoints.ContainsKey(j))
                return m_IDjoints[j];
            return -1;
        }

        public ShapeController GetShape(Entity e)
        {
            return m_shapeMap[e];
        }

        /// <summary>
        /// For each entity of the shape, in this order: remove joints and welds touching it, tell
        /// the ownership manager, and drop both ID map entries. Then the shape cleans itself up and
        /// leaves m_shapes. Every entity must be registered, or the m_IDentities lookups throw.
        /// </summary>
        public void RemoveShape(ShapeController shape)
        {
            List<Entity> entities = shape.GetEntities();
            for (int i = 0; i < entities.Count; i++)
            {
                // Iterates backwards because RemoveJoint removes the joint from m_joints, which
                // would shift later indices in a forward loop.
                for (int j = m_joints.Count - 1; j >= 0; j--)
                {
                    if (m_joints[j].ConnectionA == entities[i] || m_joints[j].ConnectionB == entities[i])
                    {
                        RemoveJoint(m_joints[j]);
                    }
                }
                RemoveWelds(entities[i]);
                // The ID is read from m_IDentities here and on the next line, so the m_IDentities
                // entry has to be removed last.
                m_ownershipManager.RemoveObject(m_IDentities[entities[i]]);
                // Its ids no longer name an entity.
                m_entityIDs.Remove(m_IDentities[entities[i]]);
                m_IDentities.Remove(entities[i]);
            }
            // Clean receives the world and m_shapeMap; this method does not touch m_shapeMap
            // itself.
            shape.Clean(m_sim, m_shapeMap);
            m_shapes.Remove(shape);
        }

        /// <summary>
        /// Takes the joint out of the simulation before the ID lookup, so an unregistered joint is
        /// removed from the simulation and then m_IDjoints[j] throws KeyNotFoundException.
        /// </summary>
        public void RemoveJoint(BaseJointController j)
        {
            j.RemoveFromSim();

            int id = m_IDjoints[j];
            m_IDjoints.Remove(j);
            m_jointIDs.Remove(id);
            m_joints.Remove(j);
        }

        /// <summary>
        /// Builds a shape of the requested type at pos and sets all its entities' friction to 0.1.
        /// It applies material 1 and gray, appends the shape to m_shapes and registers its
        /// entities' IDs. Local creations are also queued for the creation packet and marked as
        /// owned by this player. Returns the new shape.
        /// </summary>
        public ShapeController GenerateBlock(Vector3 pos, ENT_TYPES entityType, bool isLocallyCreated)
        {
            ShapeController newShape = null;

            // Types not listed, including MAX_TYPE, leave newShape null, and the GetEntities call
            // below then throws NullReferenceException.
            switch (entityType)
            {
                case ENT_TYPES.CUBE:
                    newShape = new CubeObj(m_sim, pos, 2, 2, 2);
                    break;
                case ENT_TYPES.CONE:
                    newShape = new ConeObj(m_sim, pos, 2, 2);
                    break;
                case ENT_TYPES.CAPSULE:
                    newShape = new CapsuleObj(m_sim, pos, 2, 2);
                    break;
                case ENT_TYPES.CYLINDER:
                    newShape = new CylinderObj(m_sim, pos, 2, 2);
                    break;
                case ENT_TYPES.SPHERE:
                    newShape = new SphereObj(m_sim, pos, 2);
                    break;
                case ENT_TYPES.DOLL:
                    newShape = new AvatarDoll(m_sim, pos, m_sim.Game, m_playerAvatar, 1, false);
                    break;
                case ENT_TYPES.WHEEL_SMALL:
                    newShape = new WheelSmall(m_sim, pos);
                    break;
                case ENT_TYPES.ROCKET:
                    newShape = new PropulsionRocketObj(m_sim, pos, .5f, 2);
                    break;
                case ENT_TYPES.TARGET:
                    // A target's size comes from RandomGen.GetRand(.6f, 1.3f), so targets vary
                    // from one generation to the next.
                    newShape = new Target(m_sim, pos, RandomGen.GetRand(.6f, 1.3f));
                    break;
            }

            List<Entity> subEnts = newShape.GetEntities();
            for (int i = 0; i < subEnts.Count; i++)
            {
                subEnts[i].Material.KineticFriction = 0.1f;
                subEnts[i].Material.StaticFriction = 0.1f;
            }

            newShape.ChangeMaterial(1);
            newShape.ChangeColor(Color.Gray);
            // Targets get the default material and colour first and are then overridden, so they
            // end up with material 2 and yellow.
            if (entityType == ENT_TYPES.TARGET)
            {
                newShape.ChangeMaterial(2);
                newShape.ChangeColor(Color.Yellow);
            }

            // Appended before AddShapes so that callers reading m_shapes.Last() after this method
            // get this shape.
            m_shapes.Add(newShape);
            if (isLocallyCreated)
            {
                // LoadData and ReadCreationData set ShapeController.EntID just before calling here
                // and then look entities up starting at that value. That only works because the
                // IDs AddShapes assigns begin at EntID.
                newShape.AddShapes(m_shapeMap, m_entityIDs, m_IDentities, m_newCreationIDs, m_newCreationPos);

                m_creationType.Add(entityType);
                HasCreationData = true;

                byte myID = m_screen.MyID;
                // Passes every ID still pending in m_newCreationIDs, including IDs from earlier
                // creations that WriteCreationData has not yet sent.
                for (int i = 0; i < m_newCreationIDs.Count; i++)
                {
                    m_ownershipManager.AddObject(m_newCreationIDs[i], true, myID);
                }
            }
            else
            {
                // Non-local shapes get IDs but no creation record and no ownership entry here;
                // LoadData and ReadCreationData add ownership themselves.
                newShape.AddShapes(m_shapeMap, m_entityIDs, m_IDentities, null, null);
            }

            // Offline nothing sends creation data, so the pending lists are emptied after each
            // call instead of growing.
            if (!IsNetworked)
            {
                m_newCreationIDs.Clear();
                m_newCreationPos.Clear();
                m_creationType.Clear();
            }

            return newShape;
        }

        /// <summary>
        /// The joint's ID comes from the shared entity counter, so joint IDs interleave with entity
        /// IDs. Ownership is not registered here.
        /// </summary>
        public void AddJoint(Entity e1, Entity e2, Vector3 pos1, Vector3 pos2)
        {
            int id = GetNextID();

            BaseJointController newJoint = new BaseJointController(m_sim, e1, e2, pos1, pos2);
            m_joints.Add(newJoint);

            m_IDjoints.Add(newJoint, id);
            m_jointIDs.Add(id, newJoint);
        }

        /// <summary>
        /// Post-increment on the static counter: if EntID is 7, this returns 7 and leaves EntID at
        /// 8. The counter is shared by every instance.
        /// </summary>
        public int GetNextID()
        {
            int curID = ShapeController.EntID;
            ShapeController.EntID++;
            return curID;
        }

        /// <summary>
        /// Returns the first joint in list order whose CheckRay reports a hit, which is not
        /// necessarily the one closest to the ray's origin.
        /// </summary>
        public bool GetViewedJoint(out BaseJointController j, Ray r)
        {
            for (int i = 0; i < m_joints.Count; i++)
            {
                bool hit = m_joints[i].CheckRay(r);

                if (hit)
                {
                    j = m_joints[i];
                    return true;
                }
            }

            j = null;
            return false;
        }

        /// <summary>
        /// Uses the physics space's ray cast and treats a hit on the ground entity as a miss. On a
        /// miss, e is null and pos is the zero vector.
        /// </summary>
        public bool GetViewedEntity(out Entity e, out Vector3 pos, Ray ray)
        {
            RayCastResult result;
            bool hit = m_sim.Space.RayCast(ray, out result);

            if (hit)
            {
                var entityCollidable = result.HitObject as BEPUphysics.Collidables.MobileCollidables.EntityCollidable;
                if (entityCollidable.Entity != m_sim.Ground)
                {
                    e = entityCollidable.Entity;
                    pos = result.HitData.Location;
                    return true;
                }
            }

            e = null;
            pos = new Vector3();
            return false;
        }

        /// <summary>
        /// Constraint states are updated before the switch to kinematic. UpdateWeldStates and
        /// UpdateJointStates test only the other end of each constraint, so e's own state at that
        /// moment does not matter.
        /// </summary>
        public void KinematicEntity(Entity e)
        {
            UpdateWeldStates(e, false);
            UpdateJointStates(e, false);
            e.BecomeKinematic();
        }

        public void DynamicEntity(Entity e)
        {
            UpdateWeldStates(e, true);
            UpdateJointStates(e, true);

            // Becomes dynamic with a mass of 10; any earlier mass is not restored.
            e.BecomeDynamic(10f);
        }

        /// <summary>
        /// Making e dynamic always reactivates every weld that touches it. Making e kinematic
        /// deactivates a weld only when its other end is also not dynamic. Example: for weld A–B
        /// with B kinematic, making A kinematic turns the weld off; with B dynamic, the weld keeps
        /// its current state.
        /// </summary>
        private void UpdateWeldStates(Entity e, bool isDynamic)
        {
            for (int i = 0; i < m_welds.Count; i++)
            {
                if (m_welds[i].BallSocketJoint.ConnectionA == e)
                {
                    if (isDynamic)
                    {
                        m_welds[i].IsActive = true;
                    }
                    else
                    {
                        if (!m_welds[i].BallSocketJoint.ConnectionB.IsDynamic)
                        {
                            m_welds[i].IsActive = false;
                        }
                    }
                }
                else if (m_welds[i].BallSocketJoint.ConnectionB == e)
                {
                    if (isDynamic)
                    {
                        m_welds[i].IsActive = true;
                    }
                    else
                    {
                        if (!m_welds[i].BallSocketJoint.ConnectionA.IsDynamic)
                        {
                            m_welds[i].IsActive = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same rule as UpdateWeldStates to the BaseJointController list.
        /// </summary>
        private void UpdateJointStates(Entity e, bool isDynamic)
        {
            for (int i = 0; i < m_joints.Count; i++)
            {
                if (m_joints[i].ConnectionA == e)
                {
                    if (isDynamic)
                    {
                        m_joints[i].IsActive = true;
                    }
                    else
                    {
                        if (!m_joints[i].ConnectionB.IsDynamic)
                        {
                            m_joints[i].IsActive = false;
                        }
                    }
                }
                else if (m_joints[i].ConnectionB == e)
                {
                    if (isDynamic)
                    {
                        m_joints[i].IsActive = true;
                    }
                    else
                    {
                        if (!m_joints[i].ConnectionA.IsDynamic)
                        {
                            m_joints[i].IsActive = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The weld is added to both the tracking list and the physics Space. RemoveWelds or
        /// RemoveShape must take it out of both.
        /// </summary>
        public void WeldEntities(Entity e1, Entity e2)
        {
            m_welds.Add(new WeldJoint(e1, e2));
            m_sim.Space.Add(m_welds.Last());
        }

        /// <summary>
        /// Iterates backwards so that RemoveAt does not skip the weld that slides into the removed
        /// slot.
        /// </summary>
        public void RemoveWelds(Entity e)
        {
            for (int i = m_welds.Count - 1; i >= 0; i--)
            {
                if (m_welds[i].InvolvedEntities.Contains(e))
                {
                    m_sim.Space.Remove(m_welds[i]);
                    m_welds.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// The host releases its own locks at once. A client only sets the release flag; because
        /// HasLockData is not set here, the release goes out with the next lock packet that
        /// something else triggers.
        /// </summary>
        public void ReleaseLocks()
        {
            m_bReleaseLocks = true;
            if (IsHost)
            {
                m_lockManager.UnlockAllForPlayer(m_screen.MyID, true);
            }
        }

        /// <summary>
        /// Offline, every lock is granted. The host checks only this single ID and locks it at
        /// once, while ReadLockData checks a whole jointed group for clients. A client records the
        /// request, flags a lock packet and returns false; the answer arrives later through
        /// ReadLockData and m_screen.CommitLockAction.
        /// </summary>
        public bool RequestLock(int i, byte playerID)
        {
            if (!IsNetworked)
            {
                return true;
            }

            m_iRequestedLock = i;
            if (IsHost)
            {
                quickList.Clear();
                quickList.Add(i);
                if (m_lockManager.AreIDsAvailable(quickList))
                {
                    m_lockManager.LockToID(playerID, i, true);
                    return true;
                }
                return false;
            }

            HasLockData = true;
            return false;
        }

        //SAVE FUNCTIONS
        //WRITE SHAPE AMMOUNT
        //FOR EACH SHAPE, LOOP THROUGH ITS ENTITIES AND WRITE THEIR STATES ON ONE LINE
        //WRITE JOINT AMMOUNT
        public void SaveData(BinaryWriter writer)
        {
            // Layout: an int 0, then the shape count. Each shape writes its default part's ID,
            // position, type byte and scale, followed by one record per entity: ID, position,
            // orientation, angular velocity, linear velocity and IsDynamic. The joint count comes
            // last, but joints themselves are not written. The number of entities per shape is not
            // stored; LoadData recovers it by regenerating the shape.
            writer.Write(0); //number of buildable locations
            writer.Write(m_shapes.Count);
            for (int i = 0; i < m_shapes.Count; i++)
            {
                List<Entity> curEnts = m_shapes[i].GetEntities();
                // Throws KeyNotFoundException if the shape's default part has no registered ID.
                writer.Write(m_IDentities[m_shapes[i].GetDefaultPart()]);

                writer.Write(m_shapes[i].GetDefaultPart().Position.X);
                writer.Write(m_shapes[i].GetDefaultPart().Position.Y);
                writer.Write(m_shapes[i].GetDefaultPart().Position.Z);
                writer.Write((byte)m_shapes[i].ObjectType);

                writer.Write(m_shapes[i].GetScale().X);
                writer.Write(m_shapes[i].GetScale().Y);
                writer.Write(m_shapes[i].GetScale().Z);

                // Angular velocity is written before linear velocity, and LoadData reads them in
                // the same order.
                for (int j = 0; j < curEnts.Count; j++)
                {
                    Entity curEnt = curEnts[j];
                    writer.Write(m_IDentities[curEnt]);
                    writer.Write(curEnt.Position.X);
                    writer.Write(curEnt.Position.Y);
                    writer.Write(curEnt.Position.Z);

                    writer.Write(curEnt.Orientation.X);
                    writer.Write(curEnt.Orientation.Y);
                    writer.Write(curEnt.Orientation.Z);
                    writer.Write(curEnt.Orientation.W);

                    writer.Write(curEnt.AngularVelocity.X);
                    writer.Write(curEnt.AngularVelocity.Y);
                    writer.Write(curEnt.AngularVelocity.Z);

                    writer.Write(curEnt.LinearVelocity.X);
                    writer.Write(curEnt.LinearVelocity.Y);
                    writer.Write(curEnt.LinearVelocity.Z);

                    writer.Write(curEnt.IsDynamic);
                }
            }

            writer.Write(m_joints.Count);
        }

        /// <summary>
        /// Places numSteps cubes, interpolating scale and Y rotation by i/numSteps. The last step
        /// therefore uses (numSteps-1)/numSteps of the way to the end values, and with one step
        /// only the start values are used. Example: 14 steps from depth 40 to 1 give the last step
        /// a depth of 40 - 39*13/14, about 3.79.
        /// </summary>
        public void GenerateStairs(Vector3 firstStair, Vector3 offset, Vector3 startScale, Vector3 endScale, int numSteps, float yRotStart, float yRotEnd, bool touchesFloor, bool isStatic)
        {
            // Lifted by half the start height, so the first step's bottom sits at firstStair.Y.
            Vector3 curPos = firstStair + new Vector3(0, startScale.Y / 2, 0);

            for (int i = 0; i < numSteps; i++)
            {
                ENT_TYPES newEnt = ENT_TYPES.CUBE;

                Quaternion newQuat = Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0), yRotStart + (float)i / (float)numSteps * (yRotEnd - yRotStart));
                Matrix newQ = Matrix.CreateFromQuaternion(newQuat);

                // Passes false for local creation, so level pieces are not queued as creation
                // data.
                GenerateBlock(curPos, newEnt, false);
                m_shapes.Last().GetDefaultPart().Orientation = newQuat;
                m_shapes.Last().SetScale(startScale + (endScale - startScale) * ((float)i / (float)numSteps));
                if (isStatic)
                {
                    m_shapes.Last().GetDefaultPart().BecomeKinematic();
                }
                // Stretches the box down to the floor: its height becomes curPos.Y plus its
                // current half-height, and its centre moves to its new half-height. Example: at
                // curPos.Y 10 with half-height 2, the height becomes 12 and the centre moves to y
                // 6, so the box spans 0 to 12 and its top stays where it was. The default part
                // must be a Box.
                if (touchesFloor)
                {
                    ((Box)m_shapes.Last().GetDefaultPart()).Height = curPos.Y + ((Box)m_shapes.Last().GetDefaultPart()).HalfHeight;
                    Vector3 curP = m_shapes.Last().GetDefaultPart().Position;
                    m_shapes.Last().GetDefaultPart().Position = new Vector3(curP.X, ((Box)m_shapes.Last().GetDefaultPart()).HalfHeight, curP.Z);
                }

                // Y advances in world space, while X and Z follow this step's rotated Right and
                // Forward vectors. With no rotation, XNA's Forward is -Z, so a positive offset.Z
                // moves each step toward -Z.
                curPos = curPos + new Vector3(0, offset.Y, 0) + newQ.Right * offset.X + newQ.Forward * offset.Z;
            }
        }

        /// <summary>
        /// Places numTargets kinematic targets over the same steps GenerateStairs would build. Each
        /// target picks a step at random, weighted by step volume, so larger steps get more
        /// targets.
        /// </summary>
        public void GenerateStairTargets(Vector3 firstStair, Vector3 offset, Vector3 startScale, Vector3 endScale, int numSteps, int numTargets, bool scales)
        {
            List<float> volumes = new List<float>();
            // Negates Z because GenerateStairs moves along Forward, which is -Z when unrotated,
            // while offset*targetLocation below is applied directly in world space.
            offset.Z = -offset.Z;

            ENT_TYPES targetEnt = ENT_TYPES.TARGET;
            float totVol = 0;
            for (int i = 0; i < numSteps; i++)
            {
                // Uses the same i/numSteps interpolation as GenerateStairs, so each volume matches
                // the step at that index.
                Vector3 curScale = startScale + (endScale - startScale) * ((float)i / (float)numSteps);
                volumes.Add(curScale.X * curScale.Y * curScale.Z);
                totVol += volumes.Last();
            }

            for (int i = 0; i < numTargets; i++)
            {
                // Weighted pick: subtract step volumes from a random draw until it reaches zero or
                // below. Example: volumes [8, 4, 2], total 14, draw 10: 10-8=2 is still positive,
                // 2-4=-2 stops, so step 1 is chosen.
                float curArea = RandomGen.GetRand(0, totVol);
                int targetLocation = -1;
                while (curArea > 0)
                {
                    targetLocation++;
                    curArea -= volumes[targetLocation];
                }

                Vector3 curScale = startScale + (endScale - startScale) * ((float)targetLocation / (float)numSteps);
                // Random offset within the step's half-width and half-depth, and between one and
                // two step heights above the step's base point.
                Vector3 targetLoc = new Vector3(RandomGen.GetRand(-curScale.X / 2, curScale.X / 2), RandomGen.GetRand(curScale.Y, curScale.Y * 2), RandomGen.GetRand(-curScale.Z / 2, curScale.Z / 2));
                targetLoc += firstStair + offset * targetLocation;
                GenerateBlock(targetLoc, targetEnt, false);
                // Targets are made kinematic so they hang in place rather than fall.
                m_shapes.Last().GetDefaultPart().BecomeKinematic();

                // Shrinks higher targets by (1 - t) squared of their radius, where t =
                // targetLocation/numSteps. Example: t 0.5 gives a factor of 0.25.
                if (scales)
                {
                    ((Target)m_shapes.Last()).ScaleX(((Sphere)m_shapes.Last().GetDefaultPart()).Radius * ((1f - (float)targetLocation / (float)numSteps) * ((1f - (float)targetLocation / (float)numSteps))));
                }
            }
        }

        /// <summary>
        /// Every call with one step places a single box using only its start scale, so the zero end
        /// scale and offset are never used. A floor-touching 40x30x40 core gets floating blocks on
        /// short pillars at front and back, two taller pairs on the right, and a roof.
        /// </summary>
        public void DefaultLoadHouse()
        {
            GenerateStairs(new Vector3(0, 0, 0), new Vector3(), new Vector3(40, 30, 40), new Vector3(), 1, 0, 0, true, true);

            //front
            GenerateStairs(new Vector3(0, 5, 26), new Vector3(), new Vector3(8, 8, 8), new Vector3(), 1, 0, 0, false, true);
            GenerateStairs(new Vector3(13, 5, 26), new Vector3(), new Vector3(8, 8, 8), new Vector3(), 1, 0, 0, false, true);
            GenerateStairs(new Vector3(-13, 5, 26), new Vector3(), new Vector3(8, 8, 8), new Vector3(), 1, 0, 0, false, true);

            GenerateStairs(new Vector3(0, 0, 26), new Vector3(), new Vector3(2, 5, 2), new Vector3(), 1, 0, 0, true, true);
            GenerateStairs(new Vector3(13, 0, 26), new Vector3(), new Vector3(2, 5, 2), new Vector3(), 1, 0, 0, true, true);
            GenerateStairs(new Vector3(-13, 0, 26), new Vector3(), new Vector3(2, 5, 2), new Vector3(), 1, 0, 0, true, true);

            //back
            GenerateStairs(new Vector3(0, 5, -26), new Vector3(), new Vector3(8, 8, 8), new Vector3(), 1, 0, 0, false, true);
            GenerateStairs(new Vector3(13, 5, -26), new Vector3(), new Vector3(8, 8, 8), new Vector3(), 1, 0, 0, false, true);
            GenerateStairs(new Vector3(-13, 5, -26), new Vector3(), new Vector3(8, 8, 8), new Vector3(), 1, 0, 0, false, true);

            GenerateStairs(new Vector3(0, 0, -26), new Vector3(), new Vector3(2, 5, 2), new Vector3(), 1, 0, 0, true, true);
            GenerateStairs(new Vector3(13, 0, -26), new Vector3(), new Vector3(2, 5, 2), new Vector3(), 1, 0, 0, true, true);
            GenerateStairs(new Vector3(-13, 0, -26), new Vector3(), new Vector3(2, 5, 2), new Vector3(), 1, 0, 0, true, true);

            //right
            GenerateStairs(new Vector3(26, 7, -10), new Vector3(), new Vector3(6, 16, 6), new Vector3(), 1, 0, 0, false, true);
            GenerateStairs(new Vector3(26, 0, -10), new Vector3(), new Vector3(2, 8, 2), new Vector3(), 1, 0, 0, true, true);

            GenerateStairs(new Vector3(26, 7, 10), new Vector3(), new Vector3(6, 16, 6), new Vector3(), 1, 0, 0, false, true);
            GenerateStairs(new Vector3(26, 0, 10), new Vector3(), new Vector3(2, 8, 2), new Vector3(), 1, 0, 0, true, true);

            // Roof of 14 one-unit slabs stacked upward from y 30, each shallower in Z than the
            // last, from depth 40 toward 1.
            GenerateStairs(new Vector3(0, 30, 0), new Vector3(0, 1, 0), new Vector3(40, 1, 40), new Vector3(40, 1, 1), 14, 0, 0, false, true);
        }

        /// <summary>
        /// Ten layers, 4 units tall, shrinking from 95 wide (the last layer is 95 - 90*9/10 = 14
        /// wide). Twenty size-scaled targets are then spread over a strip along each of the four
        /// faces.
        /// </summary>
        public void DefaultLoadPyramid()
        {
            GenerateStairs(new Vector3(0, 0, 0), new Vector3(0, 4, 0), new Vector3(95, 4, 95), new Vector3(5, 4, 5), 10, 0, 0, false, true);

            GenerateStairTargets(new Vector3(0, 0, 47.5f), new Vector3(0, 4, -4.5f), new Vector3(95, 4, 4.5f), new Vector3(5, 4, 4), 10, 20, true);
            GenerateStairTargets(new Vector3(0, 0, -47.5f), new Vector3(0, 4, 4.5f), new Vector3(95, 4, 4.5f), new Vector3(5, 4, 4), 10, 20, true);
            GenerateStairTargets(new Vector3(47.5f, 0, 0), new Vector3(-4.5f, 4, 0f), new Vector3(4.5f, 4, 95), new Vector3(4, 4, 5), 10, 20, true);
            GenerateStairTargets(new Vector3(-47.5f, 0, 0), new Vector3(4.5f, 4, 0), new Vector3(4.5f, 4, 95), new Vector3(4, 4, 5), 10, 20, true);
        }

        /// <summary>
        /// Five 9x3x24 steps, each 6 units up and 30 toward -Z. Targets are spread over the same
        /// steps, since GenerateStairTargets negates Z to match.
        /// </summary>
        public void DefaultLoadLongStairs()
        {
            GenerateStairs(new Vector3(0, 0, 0), new Vector3(0, 6, 30), new Vector3(9, 3, 24), new Vector3(9, 3, 24), 5, 0, 0, false, true);
            GenerateStairTargets(new Vector3(0, 0, 0), new Vector3(0, 6, 30), new Vector3(9, 3, 24), new Vector3(9, 3, 24), 5, 20, false);
        }

        /// <summary>
        /// One floor-fitted 50x200x50 block, then tilted by a pitch of 1 radian and recentred at y
        /// 20. This overrides the floor fit that GenerateStairs applied.
        /// </summary>
        public void DefaultLoadHill()
        {
            GenerateStairs(new Vector3(0, 0, 0), new Vector3(), new Vector3(50, 200, 50), new Vector3(), 1, 0, 0, true, true);
            m_shapes.Last().GetDefaultPart().Orientation = Quaternion.CreateFromYawPitchRoll(0, 1, 0);
            m_shapes.Last().GetDefaultPart().Position = new Vector3(0, 20, 0);
        }

        /// <summary>
        /// Seven 17x3x17 platforms are built with isStatic false and so are not made kinematic
        /// here. Each sits above a kinematic 4x3x4 post that starts 3 units lower, and targets are
        /// spread over the platforms.
        /// </summary>
        public void DefaultLoadSliderPlatforms()
        {
            GenerateStairs(new Vector3(0, 10, 0), new Vector3(0, 6, 20), new Vector3(17, 3, 17), new Vector3(17, 3, 17), 7, 0, 0, false, false);
            GenerateStairs(new Vector3(0, 7, 0), new Vector3(0, 6, 20), new Vector3(4, 3, 4), new Vector3(4, 3, 4), 7, 0, 0, false, true);

            GenerateStairTargets(new Vector3(0, 10, 0), new Vector3(0, 6, 20), new Vector3(17, 3, 17), new Vector3(17, 3, 17), 7, 20, false);
        }

        /// <summary>
        /// Four 15-step flights, one from each corner at (±30, 0, ±30). Each climbs 2 per step
        /// diagonally toward the centre; the Z part goes through Forward, so a positive offset.Z
        /// moves toward -Z. Each flight gets its own target count.
        /// </summary>
        public void DefaultLoadCornerSteps()
        {
            GenerateStairs(new Vector3(30, 0, 30), new Vector3(-2, 2, 2), new Vector3(4, 2, 4), new Vector3(4, 2, 4), 15, 0, 0, false, true);
            GenerateStairs(new Vector3(-30, 0, 30), new Vector3(2, 2, 2), new Vector3(4, 2, 4), new Vector3(4, 2, 4), 15, 0, 0, false, true);
            GenerateStairs(new Vector3(-30, 0, -30), new Vector3(2, 2, -2), new Vector3(4, 2, 4), new Vector3(4, 2, 4), 15, 0, 0, false, true);
            GenerateStairs(new Vector3(30, 0, -30), new Vector3(-2, 2, -2), new Vector3(4, 2, 4), new Vector3(4, 2, 4), 15, 0, 0, false, true);

            GenerateStairTargets(new Vector3(30, 0, 30), new Vector3(-2, 2, 2), new Vector3(4, 2, 4), new Vector3(4, 2, 4), 15, 15, false);
            GenerateStairTargets(new Vector3(-30, 0, 30), new Vector3(2, 2, 2), new Vector3(4, 2, 4), new Vector3(4, 2, 4), 15, 12, false);
            GenerateStairTargets(new Vector3(-30, 0, -30), new Vector3(2, 2, -2), new Vector3(4, 2, 4), new Vector3(4, 2, 4), 15, 10, false);
            GenerateStairTargets(new Vector3(30, 0, -30), new Vector3(-2, 2, -2), new Vector3(4, 2, 4), new Vector3(4, 2, 4), 15, 13, false);
        }

        /// <summary>
        /// Builds preset 0 to 5; any other value builds nothing. Each preset places kinematic cubes
        /// and, in presets 4 and 5, targets.
        /// </summary>
        public void DefaultLoad(int numLoad)
        {
            Vector3 curPos = new Vector3(0, 0, 0);
            if (numLoad == 0)
            {
                for (int i = 0; i < 50; i++)
                {
                    ENT_TYPES newEnt = ENT_TYPES.CUBE;

                    Quaternion newQuat = Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0), 0);
                    Matrix newQ = Matrix.CreateFromQuaternion(newQuat);

                    // Zero rotation makes Right +X, so the 50 slabs rise 1.5 and shift 2 along X
                    // per step, starting at (2, 1.5, 0).
                    Vector3 nextCurPos = curPos + new Vector3(0, 1.5f, 0) + newQ.Right * 2;
                    curPos = nextCurPos;
                    GenerateBlock(nextCurPos, newEnt, false);
                    m_shapes.Last().GetDefaultPart().Orientation = newQuat;
                    m_shapes.Last().SetScale(new Vector3(8, 1.5f, 20));
                    m_shapes.Last().GetDefaultPart().BecomeKinematic();
                }
            }
            if (numLoad == 1)
            {
                for (int i = 0; i < 50; i++)
                {
                    ENT_TYPES newEnt = ENT_TYPES.CUBE;

                    // Yaw grows by 0.1 radian per step, so the 50 steps spiral. Each slab also
                    // gets a fixed tilt of -0.5 radian about X.
                    Quaternion newQuat = Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0), i / 10.0f);
                    Quaternion tiltQuat = Quaternion.CreateFromAxisAngle(new Vector3(1, 0, 0), -.5f);
                    Matrix newQ = Matrix.CreateFromQuaternion(newQuat);

                    Vector3 nextCurPos = curPos + new Vector3(0, 1, 0) + newQ.Right * 2;
                    curPos = nextCurPos;
                    GenerateBlock(nextCurPos, newEnt, false);
                    m_shapes.Last().GetDefaultPart().Orientation = newQuat * tiltQuat;
                    m_shapes.Last().SetScale(new Vector3(4, 1, 20));
                    m_shapes.Last().GetDefaultPart().BecomeKinematic();
                }
            }
            else if (numLoad == 2)
            {
                for (int i = 0; i < 20; i++)
                {
                    ENT_TYPES newEnt = ENT_TYPES.CUBE;

                    Quaternion newQuat = Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0), 0);
                    Matrix newQ = Matrix.CreateFromQuaternion(newQuat);

                    Vector3 nextCurPos = curPos + new Vector3(0, 1.5f, 0) + newQ.Right * 2;
                    curPos = nextCurPos;
                    GenerateBlock(nextCurPos, newEnt, false);
                    m_shapes.Last().GetDefaultPart().Orientation = newQuat;
                    m_shapes.Last().SetScale(new Vector3(12, 1.5f, 20));
                    m_shapes.Last().GetDefaultPart().BecomeKinematic();
                }

                // Each later flight starts from a jump off where the previous one ended. A yaw of
                // +PI/2 turns Right to -Z, so this flight climbs toward -Z.
                curPos += new Vector3(-30, 30, -30);
                for (int i = 0; i < 20; i++)
                {
                    ENT_TYPES newEnt = ENT_TYPES.CUBE;

                    Quaternion newQuat = Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0), (float)(Math.PI / 2.0f));
                    Matrix newQ = Matrix.CreateFromQuaternion(newQuat);

                    Vector3 nextCurPos = curPos + new Vector3(0, 1.5f, 0) + newQ.Right * 2;
                    curPos = nextCurPos;
                    GenerateBlock(nextCurPos, newEnt, false);
                    m_shapes.Last().GetDefaultPart().Orientation = newQuat;
                    m_shapes.Last().SetScale(new Vector3(12, 1.5f, 20));
                    m_shapes.Last().GetDefaultPart().BecomeKinematic();
                }

                curPos += new Vector3(0, 30, 50);
                for (int i = 0; i < 20; i++)
                {
                    ENT_TYPES newEnt = ENT_TYPES.CUBE;

                    // A yaw of -PI/2 turns Right to +Z, so this third flight climbs toward +Z.
                    Quaternion newQuat = Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0), (float)(-Math.PI / 2.0f));
                    Matrix newQ = Matrix.CreateFromQuaternion(newQuat);

                    Vector3 nextCurPos = curPos + new Vector3(0, 1.5f, 0) + newQ.Right * 2;
                    curPos = nextCurPos;
                    GenerateBlock(nextCurPos, newEnt, false);
                    m_shapes.Last().GetDefaultPart().Orientation = newQuat;
                    m_shapes.Last().SetScale(new Vector3(12, 1.5f, 20));
                    m_shapes.Last().GetDefaultPart().BecomeKinematic();
                }
            }
            else if (numLoad == 3)
            {
                for (int i = 0; i < 20; i++)
                {
                    ENT_TYPES newEnt = ENT_TYPES.CUBE;

                    // Right is +Z here, so the 20 blocks of 9x6x20 each rise 6 and move 6 along
                    // +Z.
                    Quaternion newQuat = Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0), -(float)(Math.PI / 2.0f));
                    Matrix newQ = Matrix.CreateFromQuaternion(newQuat);

                    Vector3 nextCurPos = curPos + new Vector3(0, 6, 0) + newQ.Right * 6;
                    curPos = nextCurPos;
                    GenerateBlock(nextCurPos, newEnt, false);
                    m_shapes.Last().GetDefaultPart().Orientation = newQuat;
                    m_shapes.Last().SetScale(new Vector3(9, 6, 20));
                    m_shapes.Last().GetDefaultPart().BecomeKinematic();
                }
            }
            else if (numLoad == 4)
            {
                // A 25x25 grid of 4-wide columns. A column's height falls with its distance from
                // the centre, relative to the corner distance of 12 times root 2. The centre
                // column's centre is at y 30; a corner column's centre is 30 minus a random 24 to
                // 28.
                Vector2 maxVec = new Vector2(12, 12);

                for (int i = -12; i <= 12; i++)
                {
                    for (int j = -12; j <= 12; j++)
                    {
                        ENT_TYPES newEnt = ENT_TYPES.CUBE;

                        Quaternion newQuat = Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0), -(float)(Math.PI / 2.0f));
                        Vector2 curPosVec = new Vector2(i, j);
                        Vector3 nextCurPos = new Vector3(i * 4, 30 - RandomGen.GetRand(24, 28) * (curPosVec.Length() / maxVec.Length()), j * 4);
                        curPos = nextCurPos;
                        GenerateBlock(nextCurPos, newEnt, false);
                        m_shapes.Last().GetDefaultPart().Orientation = newQuat;
                        // Scaling Y to twice the centre height makes each column reach from y 0 up
                        // to 2*Y.
                        m_shapes.Last().SetScale(new Vector3(4, nextCurPos.Y * 2, 4));
                        m_shapes.Last().GetDefaultPart().BecomeKinematic();

                        if (RandomGen.GetRand(0, 1) < .2f)
                        {
                            // Places the target 1.5 above the column top at 2*Y, whenever
                            // RandomGen.GetRand(0, 1) falls below .2.
                            GenerateBlock(nextCurPos + new Vector3(0, nextCurPos.Y + 1.5f, 0), ENT_TYPES.TARGET, false);
                            m_shapes.Last().GetDefaultPart().BecomeKinematic();
                        }
                    }
                }
            }
            else if (numLoad == 5)
            {
                for (int i = 0; i < 15; i++)
                {
                    float angle = RandomGen.GetRand(0, (float)Math.PI * 2);
                    float rad = RandomGen.GetRand(10f, 60f);
                    // Converts a random angle and radius to XZ, using sin for X and cos for Z, so
                    // basins fall in a ring 10 to 60 from the centre at random heights.
                    Vector3 pos = new Vector3(rad * (float)Math.Sin(angle), RandomGen.GetRand(1, 35), rad * (float)Math.Cos(angle));
                    CreateBasin(pos, new Vector3(RandomGen.GetRand(6f, 13), RandomGen.GetRand(5, 10), RandomGen.GetRand(6f, 13)));
                }

                ENT_TYPES newEnt = ENT_TYPES.CUBE;

                Quaternion newQuat = Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0), 0);
                // Adds a single 4x1x4 kinematic slab at y 100.
                GenerateBlock(new Vector3(0, 100, 0), newEnt, false);
                m_shapes.Last().GetDefaultPart().Orientation = newQuat;
                m_shapes.Last().SetScale(new Vector3(4, 1, 4));
                m_shapes.Last().GetDefaultPart().BecomeKinematic();
            }
        }

        /// <summary>
        /// Builds an open box from five kinematic cubes: a 1-thick floor at v and four walls of
        /// height scale.Y resting on it. The Z walls are 2 wider than scale.X so they cover the
        /// corners. Example scale (8, 6, 10): floor 8x1x10; side walls 1x6x10 at x ±4.5 and y +3;
        /// end walls 10x6x1 at z ±5.5.
        /// </summary>
        private void CreateBasin(Vector3 v, Vector3 scale)
        {
            ENT_TYPES newEnt = ENT_TYPES.CUBE;
            Vector3 nextCurPos = v;
            Quaternion newQuat = Quaternion.CreateFromAxisAngle(new Vector3(0, 1, 0), 0);

            GenerateBlock(nextCurPos, newEnt, false);
            m_shapes.Last().SetScale(new Vector3(scale.X, 1, scale.Z));
            m_shapes.Last().GetDefaultPart().Orientation = newQuat;
            m_shapes.Last().GetDefaultPart().BecomeKinematic();

            GenerateBlock(nextCurPos + new Vector3(scale.X / 2 + .5f, scale.Y / 2, 0), newEnt, false);
            m_shapes.Last().SetScale(new Vector3(1, scale.Y, scale.Z));
            m_shapes.Last().GetDefaultPart().Orientation = newQuat;
            m_shapes.Last().GetDefaultPart().BecomeKinematic();

            GenerateBlock(nextCurPos + new Vector3(-scale.X / 2 - .5f, scale.Y / 2, 0), newEnt, false);
            m_shapes.Last().SetScale(new Vector3(1, scale.Y, scale.Z));
            m_shapes.Last().GetDefaultPart().Orientation = newQuat;
            m_shapes.Last().GetDefaultPart().BecomeKinematic();

            GenerateBlock(nextCurPos + new Vector3(0, scale.Y / 2, scale.Z / 2 + .5f), newEnt, false);
            m_shapes.Last().SetScale(new Vector3(scale.X + 2, scale.Y, 1));
            m_shapes.Last().GetDefaultPart().Orientation = newQuat;
            m_shapes.Last().GetDefaultPart().BecomeKinematic();

            GenerateBlock(nextCurPos + new Vector3(0, scale.Y / 2, -scale.Z / 2 - .5f), newEnt, false);
            m_shapes.Last().SetScale(new Vector3(scale.X + 2, scale.Y, 1));
            m_shapes.Last().GetDefaultPart().Orientation = newQuat;
            m_shapes.Last().GetDefaultPart().BecomeKinematic();
        }

        //LOAD FUNCTIONS
        //FIRST INT IS NUM OF BUILDABLE LOCATIONS
        //next INT IS NUM OF SHAPES
        //FOR EACH SHAPE, READ IN SHAPE TYPE AND THEN THE STATES FOR EACH ENTITY
        //NUM JOINTS
        public void LoadData(BinaryReader reader)
        {
            // Picks colours before reading: five consecutive texels starting at index row*5 for
            // shapes, and five from row2 for targets. The sky colour is removed from the shape
            // set, so the floor and shapes never use the sky colour, though shapes may share the
            // floor's.
            Texture2D brickImg = TextureContainer.GetImage("images/colorscapes").GetSpritePage().DiffuseTex;
            Color[] textureData = new Color[brickImg.Width * brickImg.Height];
            brickImg.GetData<Color>(textureData);
            int row = RandomGen.GetRandInt(0, brickImg.Height);
            int row2 = RandomGen.GetRandInt(0, brickImg.Height);
            List<Color> usedColors = new List<Color>();
            List<Color> usedTargetColors = new List<Color>();

            int locations = 5;

            for (int i = 0; i < locations; i++)
            {
                usedColors.Add(textureData[row * locations + i]);
                usedTargetColors.Add(textureData[row2 * locations + i]);
            }
            int ranNum = RandomGen.GetRandInt(0, usedColors.Count);
            m_skyColor = usedColors[ranNum];
            usedColors.RemoveAt(ranNum);

            Renderer.SceneRenderer.SkyColor = m_skyColor;
        
            ranNum = RandomGen.GetRandInt(0, usedColors.Count);
            m_floorColor = usedColors[ranNum];

            // Skips the buildable-locations count, which SaveData always writes as 0.
            reader.ReadInt32();

            int numShapes = reader.ReadInt32();
            for (int i = 0; i < numShapes; i++)
            {
                // Keeps the counter's current value so it can be restored, then forces EntID to
                // the saved ID so the regenerated shape receives its saved IDs.
                int curShapeStartID = ShapeController.EntID;
                int curID = reader.ReadInt32(); //read in initial id
                Vector3 mainPos = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                //create shape first

                ShapeController.EntID = curID;

                ENT_TYPES curEnt = (ENT_TYPES)reader.ReadByte();
                // The type byte is cast straight to ENT_TYPES and is not range-checked here.
                GenerateBlock(mainPos, curEnt, false);

                if (curEnt == ENT_TYPES.TARGET)
                    m_shapes.Last().ChangeColor(usedTargetColors[RandomGen.GetRandInt(0, usedTargetColors.Count)]);
                else
                    m_shapes.Last().ChangeColor(usedColors[RandomGen.GetRandInt(0, usedColors.Count)]);

                if (m_shapes.Last().ObjectType == ENT_TYPES.TARGET && m_screen.GetPlayerRagdoll() != null)
                {
                    ((Target)m_shapes.Last()).SetCollider(m_screen.GetPlayerRagdoll());
                }

                Vector3 curScale = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                m_shapes.Last().SetScale(curScale);

                // curID is the default part's ID, so this restores the shape's main position
                // before the per-entity records are applied.
                m_entityIDs[curID].Position = mainPos;

                //read in ids, then entity settings
                for (int j = curID; j < ShapeController.EntID; j++)
                {
                    int newID = reader.ReadInt32(); //read in this shape's ID

                    if (curShapeStartID <= newID) //move the next free id past every loaded id, so a gap (a joint or a deleted block) is not handed out again onto a later loaded id
                    {
                        curShapeStartID = newID + 1;
                    }

                    mainPos = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    Quaternion mainQuaternion = new Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

                    Vector3 mainAng = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    Vector3 mainLin = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

                    bool isDynamic = reader.ReadBoolean();
                    m_entityIDs[newID].Position = mainPos;
                    m_entityIDs[newID].Orientation = mainQuaternion;
                    m_entityIDs[newID].AngularVelocity = mainAng;
                    m_entityIDs[newID].LinearVelocity = mainLin;

                    if (isDynamic)
                    {
                        m_entityIDs[newID].BecomeDynamic(10);
                    }
                    else
                    {
                        m_entityIDs[newID].BecomeKinematic();
                    }
                    // Loaded entities are registered with no local ownership and player 0.
                    m_ownershipManager.AddObject(newID, false, 0);
                }

                // Leaves the counter at the larger of its earlier value and one past the highest
                // loaded ID. Example: at 10 before, with loaded IDs 12 to 14, it ends at 15; at 40
                // before, it stays 40.
                ShapeController.EntID = curShapeStartID;

                // When the player has a ragdoll, it takes the saved doll's pose and the doll
                // itself is removed. The doll's IDs leave the maps, but the counter stays past
                // them.
                if (curEnt == ENT_TYPES.DOLL && m_screen.GetPlayerRagdoll() != null)
                {
                    m_screen.GetPlayerRagdoll().StandInPosition((AvatarDoll)m_shapes.Last());
                    RemoveShape(m_shapes.Last());
                }
            }

            // Reads the joint count and discards it; joints are not rebuilt.
            reader.ReadInt32();
        }

        /// <summary>
        /// Writes a byte count, then for each ID either tag 1 with the entity's ID, position,
        /// orientation, linear and angular velocity, or tag 2 with a joint ID. An ID found in
        /// neither map is counted but writes nothing.
        /// </summary>
        public bool WriteObjectData(PacketWriter writer, bool isHost)
        {
            if (HasObjectData)
            {
                HasObjectData = false;

                List<int> updateIDs = m_ownershipManager.GetOwnershipUpdates();

                writer.Write((byte)updateIDs.Count);

                foreach (int curID in updateIDs)
                {
                    if (m_entityIDs.ContainsKey(curID))
                    {
                        writer.Write((byte)1);
                        writer.Write(curID);
                        Entity ent = m_entityIDs[curID];
                        writer.Write(ent.Position);
                        writer.Write(ent.Orientation);
                        writer.Write(ent.LinearVelocity);
                        writer.Write(ent.AngularVelocity);
                    }
                    else if (m_jointIDs.ContainsKey(curID))
                    {
                        writer.Write((byte)2);
                        writer.Write(curID);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Tag-1 records are read in full even when the ID is unknown, so the reader stays aligned
        /// with the rest of the packet. Any other tag consumes only the ID.
        /// </summary>
        public void ReadObjectData(PacketReader reader, bool isHost)
        {
            int updatedObjects = reader.ReadByte();

            for (int i = 0; i < updatedObjects; i++)
            {
                byte entityOrJoint = reader.ReadByte();

                if(entityOrJoint == 1)
                {
                    int curID = reader.ReadInt32();
                    Vector3 position = reader.ReadVector3();
                    Quaternion orientation = reader.ReadQuaternion();
                    Vector3 linearVelocity = reader.ReadVector3();
                    Vector3 angularVelocity = reader.ReadVector3();

                    Entity ent;
                    if (m_entityIDs.TryGetValue(curID, out ent))
                    {
                        ent.Position = position;
                        ent.Orientation = orientation;
                        ent.LinearVelocity = linearVelocity;
                        ent.AngularVelocity = angularVelocity;
                    }
                }
                else
                {
                    reader.ReadInt32();
                }
            }
        }

        /// <summary>
        /// The host writes its lock manager's report. A client writes one int: 0 to release its
        /// locks, otherwise the ID it asked to lock. ReadLockData reads that same single int on the
        /// host.
        /// </summary>
        public bool WriteLockData(PacketWriter writer, bool isHost)
        {
            if (HasLockData)
            {
                HasLockData = false;

                if (isHost)
                {
                    m_lockManager.WriteLockInfo(writer);
                }
                else
                {
                    if (m_bReleaseLocks)
                    {
                        writer.Write(0);
                    }
                    else
                    {
                        writer.Write(m_iRequestedLock);
                    }
                    m_bReleaseLocks = false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns quickList itself, not a copy.
        /// </summary>
        private List<int> GetRelevantConnectedIds(int id)
        {
            quickList.Clear();
            FillConnectedList(quickList, id);
            return quickList;
        }

        /// <summary>
        /// Depth-first walk over joints (not welds): adds curEnt, then recurses into every joint
        /// partner not yet in the list. Example: for joints A–B and B–C starting at A, B is added
        /// through A–B, then C through B–C, giving [A, B, C]. Throws if curEnt or any joint end has
        /// no ID.
        /// </summary>
        public void FillConnectedList(List<int> curList, int curEnt)
        {
            Entity ent = m_entityIDs[curEnt];

            curList.Add(curEnt);
            for (int i = 0; i < m_joints.Count; i++)
            {
                if (m_joints[i].ConnectionA == ent)
                {
                    int newID = m_IDentities[m_joints[i].ConnectionB];
                    if (!(curList.Contains(newID)))
                    {
                        FillConnectedList(curList, newID);
                    }
                }

                if (m_joints[i].ConnectionB == ent)
                {
                    int newID = m_IDentities[m_joints[i].ConnectionA];
                    if (!(curList.Contains(newID)))
                    {
                        FillConnectedList(curList, newID);
                    }
                }
            }
        }

        public void ReadLockData(PacketReader reader, bool isHost, byte playerID)
        {
            // The IsHost property decides this machine's role. On the host, the packet is a
            // client's single int from WriteLockData.
            if (IsHost)
            {
                int lockID = reader.ReadInt32();

                // 0 is the release marker that a client writes after ReleaseLocks.
                if (lockID == 0) // got no lock, just release for the player
                {
                    m_lockManager.UnlockAllForPlayer(playerID, isHost);
                }
                else //otherwise lock the ids
                {
                    bool hasLock = false;
                    if (m_entityIDs.ContainsKey(lockID))
                    {
                        // A lock is granted only if every entity jointed to the requested one,
                        // directly or through others, is free.
                        List<int> lockedIDs = GetRelevantConnectedIds(lockID);
                        hasLock = m_lockManager.AreIDsAvailable(lockedIDs);
                    }

                    // LockToID is called whether or not the lock was granted, with hasLock passed
                    // along. HasLockData then makes the host send its report.
                    m_lockManager.LockToID(playerID, lockID, hasLock);
                    HasLockData = true;
                }
            }
            else //if we receive a response from the server
            {
                // When this machine is not the host, the isHost argument selects between the
                // host's full lock report and a single int that is read and dropped.
                if (isHost)
                {
                    // The report has three sections: requested player bytes, which are skipped;
                    // granted entries of a player byte and an int ID; and denied entries in the
                    // same form.
                    int numRequested = reader.ReadByte();
                    for (int i = 0; i < numRequested; i++)
                    {
                        reader.ReadByte();
                    }

                    byte myID = m_screen.MyID;

                    int numGranted = reader.ReadByte();
                    for (int i = 0; i < numGranted; i++)
                    {
                        byte grantedPlayer = reader.ReadByte();
                        int grantedID = reader.ReadInt32();
                        if (grantedPlayer == myID)
                        {
                            // Acts only on an entry for this player's own pending request, and
                            // only while the screen is still waiting for a lock answer.
                            if (m_iRequestedLock == grantedID)
                            {
                                if (m_screen.IsWaitingLock())
                                {
                                    m_screen.CommitLockAction(true);
                                }
                            }
                        }
                    }

                    int numDenied = reader.ReadByte();
                    for (int i = 0; i < numDenied; i++)
                    {
                        byte deniedPlayer = reader.ReadByte();
                        int deniedID = reader.ReadInt32();
                        if (deniedPlayer == myID)
                        {
                            if (m_iRequestedLock == deniedID)
                            {
                                if (m_screen.IsWaitingLock())
                                {
                                    m_screen.CommitLockAction(false);
                                }
                            }
                        }
                    }
                }
                else
                {
                    reader.ReadInt32();
                }
            }
        }

        /// <summary>
        /// Layout: a byte with the type count, one type byte per shape, then an ID and position for
        /// every pending entry, with no count for the pairs. The reader works out how many pairs
        /// each shape has by regenerating it. All pending lists are cleared once written.
        /// </summary>
        public bool WriteCreationData(PacketWriter writer, bool isHost)
        {
            if (HasCreationData)
            {
                writer.Write((byte)m_creationType.Count);
                for (int i = 0; i < m_creationType.Count; i++)
                {
                    writer.Write((byte)m_creationType[i]);
                }

                for (int i = 0; i < m_newCreationPos.Count; i++)
                {
                    writer.Write(m_newCreationIDs[i]);
                    writer.Write(m_newCreationPos[i]);
                }

                m_creationType.Clear();
                m_newCreationPos.Clear();
                m_newCreationIDs.Clear();
                HasCreationData = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// All type bytes are read into quickList first, then each shape's ID and position pairs.
        /// GenerateBlock does not use quickList, so the types survive the loop.
        /// </summary>
        public void ReadCreationData(PacketReader reader, bool isHost, byte playerID)
        {
            int numCreations = reader.ReadByte();

            quickList.Clear();

            for (int i = 0; i < numCreations; i++)
            {
                quickList.Add(reader.ReadByte());
            }

            for (int i = 0; i < quickList.Count; i++)
            {
                // An unknown type stops reading entirely, since how many pairs follow depends on
                // the type.
                if (quickList[i] >= (int)ENT_TYPES.MAX_TYPE)
                    return;

                int curShapeStartID = ShapeController.EntID;
                int curID = reader.ReadInt32(); //read in initial id
                Vector3 mainPos = reader.ReadVector3();

                // An ID already used by an entity or joint stops reading, and no later shapes in
                // the packet are created.
                if (m_entityIDs.ContainsKey(curID) || m_jointIDs.ContainsKey(curID))
                    return;

                // Forces the counter so the new shape receives the sender's IDs; it is restored to
                // its previous value after the shape.
                ShapeController.EntID = curID;

                GenerateBlock(mainPos, (ENT_TYPES)quickList[i], false);

                m_entityIDs[curID].Position = mainPos;

                // Starts at curID + 1 because the first ID's pair was already read above. Each
                // later entity's position is applied and its ownership recorded for the sending
                // player.
                for (int j = curID + 1; j < ShapeController.EntID; j++)
                {
                    int newID = reader.ReadInt32(); //read in this shape's ID

                    mainPos = reader.ReadVector3();
               
                    if (m_entityIDs.ContainsKey(newID))
                    {
                        m_entityIDs[newID].Position = mainPos;
                        m_ownershipManager.AddObject(newID, false, playerID);
                    }
                }

                ShapeController.EntID = curShapeStartID;
            }
        }

        /// <summary>
        /// Writes an int count, then each ID followed by that object's own property bytes. An ID
        /// found in neither map writes only the ID.
        /// </summary>
        public bool WriteObjPropertyData(PacketWriter writer, bool isHost)
        {
            if (HasObjPropertyData)
            {
                List<int> propertyUpdateIDs = m_ownershipManager.GetOwnedEditedProperties();

                writer.Write(propertyUpdateIDs.Count);

                foreach (int curID in propertyUpdateIDs)
                {
                    writer.Write(curID);
                    if (m_entityIDs.ContainsKey(curID))
                    {
                        ShapeController s = m_shapeMap[m_entityIDs[curID]];
                        s.WriteChangedProperties(writer);
                    }
                    else if(m_jointIDs.ContainsKey(curID))
                    {
                        BaseJointController j = m_jointIDs[curID];
                        j.WriteChangedProperties(writer);
                    }
                }

                HasObjPropertyData = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stops early when the packet runs out of data. An unknown ID reads nothing beyond the ID
        /// itself.
        /// </summary>
        public void ReadObjPropertyData(PacketReader reader, bool isHost)
        {
            int iUpdates = reader.ReadInt32();

            for (int i = 0; i < iUpdates && reader.Position < reader.Length; i++)
            {
                int objID = reader.ReadInt32();

                if (m_entityIDs.ContainsKey(objID))
                {
                    ShapeController s = m_shapeMap[m_entityIDs[objID]];
                    s.ReadChangedProperties(reader);
                }
                else if(m_jointIDs.ContainsKey(objID))
                {
                    BaseJointController j = m_jointIDs[objID];
                    j.ReadChangedProperties(reader);
                }
            }
        }

        /// <summary>
        /// The ownership section's layout is entirely up to the ownership manager; this method only
        /// checks and clears the flag.
        /// </summary>
        public bool WriteOwnershipData(PacketWriter writer, bool isHost)
        {
            if (HasObjectOwnershipData)
            {
                HasObjectOwnershipData = false;
                m_ownershipManager.WriteOwnership(writer);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hands the whole ownership section to the ownership manager.
        /// </summary>
        public void ReadOwnershipData(PacketReader reader, bool isHost)
        {
            m_ownershipManager.ReadOwnerships(reader);
        }
    }
}
