/*
 * Simulates a short-range infrared distance sensor that is attached as a child entity. It reuses
 * the laser rangefinder base for its box shape, physics setup and notification port, but casts
 * only a narrow fan of three rays. Each update adds the frame time, and once more than 0.1 seconds
 * have built up it rebuilds the ray origin from the parent's pose, the box's local orientation and
 * RayOffset. It then requests a 2D raycast and takes any result already queued. The nearest impact
 * that is not on the sensor's own box material becomes Distance, and the raw scan goes to whatever
 * port was passed to Register.
 */
using System;
using System.ComponentModel;
using System.Linq;

using Microsoft.Ccr.Core;

using Microsoft.Dss.Core;
using Microsoft.Dss.Core.Attributes;

using Microsoft.Robotics.PhysicalModel;
using Microsoft.Robotics.Simulation;
using Microsoft.Robotics.Simulation.Engine;
using Microsoft.Robotics.Simulation.Physics;

using Microsoft.Xna.Framework.Graphics;
using xna = Microsoft.Xna.Framework;
using W = Microsoft.Robotics.Simulation.Physics;

using submgr = Microsoft.Dss.Services.SubscriptionManager;

namespace CS.Rescue.Lib
{
    [DataContract]
    [Editor(typeof(Microsoft.Robotics.Simulation.GenericObjectEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [Microsoft.Robotics.Simulation.Engine.RequiresParent]
    public class CLR_IREntity : CLR_LaserRangeFinderEntity
    {
        /// <summary>
        /// Latest measured range, written during a scan; it starts each scan at
        /// RaycastProperties.Range and only ever shrinks from there.
        /// </summary>
        private float _distance;
        /// <summary>
        /// Ray origin offset from the parent's position, in the parent's frame; it is rotated into
        /// world space on every scan.
        /// </summary>
        private Vector3 _RayOffset;

        [DataMember]
        public float Distance
        {
            get { return _distance; }
            set { _distance = value; }
        }

        [DataMember]
        public Vector3 RayOffset
        {
            get { return _RayOffset; }
            set { _RayOffset = value; }
        }

        public CLR_IREntity()
        {  
        }

        /// <summary>
        /// Builds the ray fan: a span of 6 with 3 rays gives StartAngle -3, EndAngle 3 and
        /// AngleIncrement 6/(3-1) = 3, so rays are cast at -3, 0 and 3, each reaching 1.86.
        /// </summary>
        public CLR_IREntity(Pose localPose) : 
            base(localPose)
        {
            float range = 1.86f;
            float sickTotalSpan = 6;
            float sickRays = 3;

            RaycastProperties = new W.RaycastProperties();
            RaycastProperties.StartAngle = -sickTotalSpan/2.0f;
            RaycastProperties.EndAngle = sickTotalSpan/2.0f;
            RaycastProperties.AngleIncrement = sickTotalSpan / (sickRays - 1);
            RaycastProperties.Range = range;
            RaycastProperties.OriginPose = new Pose();

            Flags |= VisualEntityProperties.Large;
        }

        public override void Initialize(GraphicsDevice device, PhysicsEngine physicsEngine)
        {
            base.Initialize(device, physicsEngine);
        }

        public override void Update(FrameUpdate update)
        {
            base.Update(update);

            // The second base update runs with RaycastProperties set to null, and the saved object
            // is restored afterwards so the scan below still has its fan settings.
            RaycastProperties savedProperties = RaycastProperties;
            RaycastProperties = null;
            base.Update(update);
            RaycastProperties = savedProperties;

            ElapsedSinceLastScan += (float)update.ElapsedTime;
            ApplicationTime = (float)update.ApplicationTime;

            // Scans are throttled to one per 0.1 seconds of accumulated time; if RaycastProperties
            // was never set, no scan happens at all.
            if (ElapsedSinceLastScan > 0.1 && RaycastProperties != null)
            {
                ElapsedSinceLastScan = 0.0f;

                // World orientation of the rays is the parent orientation times the box's local
                // orientation, followed by a half turn (pi radians) about the Y axis.
                RaycastProperties.OriginPose.Orientation =
                TypeConversion.FromXNA(
                    TypeConversion.ToXNA(Parent.State.Pose.Orientation) * // Result a quaternion
                    TypeConversion.ToXNA(LaserBox.BoxState.LocalPose.Orientation) *
                    xna.Quaternion.CreateFromAxisAngle(new xna.Vector3(0, 1, 0), (float)(Math.PI)));

                // RayOffset is rotated by the parent's orientation only, not the box's, before
                // being added to the parent's position.
                xna.Matrix parentOrientation = xna.Matrix.CreateFromQuaternion(TypeConversion.ToXNA(Parent.State.Pose.Orientation));
                xna.Vector3 offset = xna.Vector3.Transform(TypeConversion.ToXNA(RayOffset), parentOrientation);
                RaycastProperties.OriginPose.Position =
                    Parent.State.Pose.Position + TypeConversion.FromXNA(offset);

                // reset the previous result and request a new one
                RaycastResultsPort = PhysicsEngine.Raycast2D(RaycastProperties);

                // sense the returned values and populate raycast
                RaycastResult result;
                // Test does not wait: if no result has been posted yet, result stays null and this
                // scan is dropped until the next interval.
                RaycastResultsPort.Test(out result);
                LastResults = result;

                if (LastResults != null)
                {
                    // hand the scan to the registered notification target
                    if (_serviceNotification != null)
                        _serviceNotification.Post(LastResults);

                    // reset distance
                    float d_min_sqr = RaycastProperties.Range * RaycastProperties.Range;
                    Distance = RaycastProperties.Range;
                    xna.Vector4 v_origin = new xna.Vector4(TypeConversion.ToXNA(RaycastProperties.OriginPose.Position), 1.0f);

                    // make sure we're not getting hits from another part of this ent
                    foreach (RaycastImpactPoint impact in LastResults.ImpactPoints)
                    {
                        // Impacts are matched by material name, so a hit on any object whose
                        // material has the same name as the box's is skipped as well.
                        if (impact.Material.Name == LaserBox.BoxState.Material.Name)
                        {
                            continue;
                        }

                        // Squared distances are compared so only the winning hit needs a square
                        // root; for example, origin (0,0,0) and impact (0.3,0,0.4) give 0.25,
                        // below 1.86² = 3.4596, so Distance becomes 0.5.
                        xna.Vector3 v = new xna.Vector3((impact.Position.X - v_origin.X), (impact.Position.Y - v_origin.Y), (impact.Position.Z - v_origin.Z));
                        float d2_curr = v.LengthSquared();
                        if (d2_curr < d_min_sqr)
                        {
                            d_min_sqr = d2_curr;
                            // Distance is written when a closer hit is found; if every impact is
                            // skipped or out of range, it stays at the full range set above.
                            Distance = (float)Math.Sqrt(d_min_sqr);
                        }
                    }

                    if (LastResults.ImpactPoints.Count == 0)
                        Distance = RaycastProperties.Range;
                }
            }
        }
    }
}
