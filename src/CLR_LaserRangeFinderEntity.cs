/*
 * Provides a box-shaped sensor entity that must sit under a parent entity and holds the raycast
 * state shared with derived sensors: ray properties, the result port, the last result and timing
 * counters. Initialize adds the box to the entity's physics primitives before the base setup and
 * physics entity creation, and reports failures through InitError instead of throwing. Register
 * lets one port receive scan results, which derived Update code posts to.
 */
using System;
using System.ComponentModel;

using Microsoft.Dss.Core;
using Microsoft.Dss.Core.Attributes;

using Microsoft.Ccr.Core;

using Microsoft.Robotics.Simulation;
using Microsoft.Robotics.Simulation.Engine;
using Microsoft.Robotics.Simulation.Physics;

using Microsoft.Robotics.PhysicalModel;

using Microsoft.Xna.Framework.Graphics;
using W = Microsoft.Robotics.Simulation.Physics;

namespace CS.Rescue.Lib
{
    [DataContract]
    [Editor(typeof(Microsoft.Robotics.Simulation.GenericObjectEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [Microsoft.Robotics.Simulation.Engine.RequiresParent]
    public class CLR_LaserRangeFinderEntity : VisualEntity
    {
        private float _elapsedSinceLastScan;
        private float _appTime;

        /// <summary>
        /// Seconds accumulated since the last scan; derived classes add the frame time and reset it
        /// to zero when they scan.
        /// </summary>
        protected float ElapsedSinceLastScan { get { return _elapsedSinceLastScan; } set { _elapsedSinceLastScan = value; } }
        protected float ApplicationTime { get { return _appTime; } set { _appTime = value; } }

        /// <summary>
        /// Time interval between two laser scans
        /// </summary>
        const float SCAN_INTERVAL = 0.25f; // taking 4 scans per second

        private Port<RaycastResult> _raycastResultsPort;
        private RaycastResult _lastResults;

        protected Port<RaycastResult> RaycastResultsPort { get { return _raycastResultsPort; } set { _raycastResultsPort = value; } }
        protected RaycastResult LastResults { get { return _lastResults; } set { _lastResults = value; } }

        protected float ScanInterval { get { return SCAN_INTERVAL; } }

        /// <summary>
        /// Physics specific properties to raycast with.
        /// </summary>
        private W.RaycastProperties _raycastProperties;

        [DataMember]
        public W.RaycastProperties RaycastProperties { get { return _raycastProperties; } set { _raycastProperties = value; } }
        

        /// <summary>
        /// Size of the red dot on the ground
        /// </summary>
        private const float IMPACT_SPHERE_RADIUS = 0.02f;

        private W.BoxShape _laserBox;

        [DataMember]
        [Description("The geometry representation of the laser rangefinder.")]
        public W.BoxShape LaserBox
        {
            get { return _laserBox; }
            set { _laserBox = value; }
        }

        public CLR_LaserRangeFinderEntity()
        {

        }

        /// <summary>
        /// Creates the box named "SickLRF" with mass 0.5 and size 0.15 x 0.20 x 0.18 at the given
        /// local pose; the parameterless constructor leaves LaserBox null.
        /// </summary>
        public CLR_LaserRangeFinderEntity(Pose localPose)
        {
            W.BoxShapeProperties lrfProperties = new W.BoxShapeProperties("SickLRF", 0.5f, localPose, new Vector3(0.15f, 0.20f, 0.18f));
            _laserBox = new W.BoxShape(lrfProperties);
        }

        public override void Initialize(GraphicsDevice device, PhysicsEngine physicsEngine)
        {
            try
            {
                InitError = string.Empty;

                if (Parent == null)
                    throw new Exception("This entity must be a child of another entity.");

                // The box is added first so that the base setup and CreateAndInsertPhysicsEntity
                // find it among this entity's primitives.
                State.PhysicsPrimitives.Add(_laserBox);

                base.Initialize(device, physicsEngine);
                CreateAndInsertPhysicsEntity(physicsEngine);
            }
            catch (Exception ex)
            {
                // Any failure, including a missing parent, is recorded rather than rethrown:
                // HasBeenInitialized is cleared and InitError holds the full exception text.
                HasBeenInitialized = false;
                InitError = ex.ToString();
            }
        }

        public void Register(Port<RaycastResult> notificationTarget)
        {
            if (notificationTarget == null)
                throw new ArgumentNullException("notificationTarget");

            // Only one target may be registered, and nothing here clears it, so any later call
            // throws.
            if (_serviceNotification != null)
                throw new InvalidOperationException("A notification target is already registered");

            _serviceNotification = notificationTarget;
        }

        /// <summary>
        /// Null until Register is called; derived classes post each non-null scan result here.
        /// </summary>
        protected Port<RaycastResult> _serviceNotification;
    }
}
