/*
 * Places a gem in the simulation as a triangle-mesh environment entity loaded from a mesh file and
 * tagged with a GemType. SetPose only stores a target position, which the next Update applies
 * once. Any exception thrown while the base class initializes the mesh is kept as a message in
 * errorString instead of propagating.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Robotics.Simulation;
using Microsoft.Robotics.Simulation.Engine;
using Microsoft.Robotics.Simulation.Physics;
using Microsoft.Robotics.PhysicalModel;
using Microsoft.Dss.Core.Attributes;
using System.ComponentModel;
using System.Drawing.Imaging;

namespace CS.Rescue.Lib
{
    [DataContract]
    [Editor(typeof(GenericObjectEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public class RE_GEM : TriangleMeshEnvironmentEntity
    {
        public string errorString;

        /// <summary>
        /// Stays Black unless the type-taking constructor or the property sets it.
        /// </summary>
        private GemType _gem_type = GemType.Black;
        [DataMember]
        public GemType gem_type
        {
            get { return _gem_type; }
            set { _gem_type = value; }
        }

        /// <summary>
        /// Passes a null shape so the entity is built from the mesh file alone, and sets the mesh
        /// type to Converted.
        /// </summary>
        public RE_GEM(Microsoft.Robotics.PhysicalModel.Vector3 intialPos, GemType type, string ObjFile):base(intialPos, ObjFile,(Shape)null)
        {
            _gem_type = type;
            base.MeshEntityType = MeshEntityType.Converted;
        }
        public RE_GEM()
        {
        }
        /// <summary>
        /// SetFlash sets this to 4 and each Update subtracts the elapsed seconds, so it counts down
        /// and keeps going below zero.
        /// </summary>
        private double flash = 0;
        private void SetFlash()
        {
           flash=4;
        }
        private bool bSetPose = false;

        Microsoft.Xna.Framework.Vector3 GemPos = new Microsoft.Xna.Framework.Vector3();
        Microsoft.Xna.Framework.Vector3 GemRot = new Microsoft.Xna.Framework.Vector3(0,0,0);

        public override void Update(FrameUpdate update)
        {
            base.Update(update);
            if (bSetPose)
            {
                bSetPose = false;
              this.Position = GemPos;
            }

          flash -= update.ElapsedTime;
        }
        /// <summary>
        /// Only records the target; the entity moves on the next Update, which clears the flag so
        /// the move is applied once.
        /// </summary>
        public void SetPose(Microsoft.Xna.Framework.Vector3 pos)
        {
            bSetPose = true;
            GemPos = pos;
        }
        public override void Initialize(GraphicsDevice device, PhysicsEngine physicsEngine)
        {
            try
            {
                base.Initialize(device, physicsEngine);
            }
            catch (Exception err)
            {
                errorString = err.Message;
            }
        }
    }
}
