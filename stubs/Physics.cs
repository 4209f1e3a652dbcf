// Stand-in for the physics side of Microsoft Robotics Developer Studio's simulation engine
// (Microsoft.Robotics.Simulation.Physics): shapes, materials, wheel properties and the physics engine. Plain
// replacement so the library runs here: nothing is simulated (no forces, no collisions, nothing moves); the
// engine only keeps the registered shapes so that Raycast2D and cameras can see the boxes at their world place.
using System;
using System.Collections.Generic;
using Microsoft.Ccr.Core;
using Microsoft.Robotics.Simulation.Engine;
using P = Microsoft.Robotics.PhysicalModel;
using X = Microsoft.Xna.Framework;

namespace Microsoft.Robotics.Simulation.Physics
{
    /// <summary>
    /// Simulation flags of an entity.
    /// </summary>
    [Flags]
    public enum EntitySimulationModifiers
    {
        Kinematic = 1,
        DisableCollisions = 32,
    }

    /// <summary>
    /// Surface material of a shape.
    /// </summary>
    public class MaterialProperties
    {
        public string Name;
        public float Restitution;
        public float DynamicFriction;
        public float StaticFriction;
        public MaterialAdvancedProperties Advanced;

        public MaterialProperties(string name, float restitution, float dynamicFriction, float staticFriction)
        {
            Name = name;
            Restitution = restitution;
            DynamicFriction = dynamicFriction;
            StaticFriction = staticFriction;
        }
    }

    /// <summary>
    /// Anisotropic friction of a material.
    /// </summary>
    public class MaterialAdvancedProperties
    {
        public float AnisotropicDynamicFriction;
        public float AnisotropicStaticFriction;
        public P.Vector3 AnisotropyDirection;
    }

    /// <summary>
    /// Properties common to all shapes. A shape that is given no material gets one named like the
    /// shape, so raycast impacts always carry a material.
    /// </summary>
    public class ShapeProperties
    {
        public string Name;
        public float Mass;
        public P.Pose LocalPose;
        public P.Vector4 DiffuseColor;
        public MaterialProperties Material;

        public ShapeProperties(string name, float mass, P.Pose localPose)
        {
            Name = name;
            Mass = mass;
            LocalPose = localPose;
            Material = new MaterialProperties(name, 0, 0, 0);
        }
    }

    /// <summary>
    /// A box: Dimensions are the full sizes along the local x, y and z axes.
    /// </summary>
    public class BoxShapeProperties : ShapeProperties
    {
        public P.Vector3 Dimensions;

        public BoxShapeProperties(float mass, P.Pose localPose, P.Vector3 dimensions)
            : this(null, mass, localPose, dimensions)
        {
        }

        public BoxShapeProperties(string name, float mass, P.Pose localPose, P.Vector3 dimensions)
            : base(name, mass, localPose)
        {
            Dimensions = dimensions;
        }
    }

    public class SphereShapeProperties : ShapeProperties
    {
        public float Radius;

        public SphereShapeProperties(float mass, P.Pose localPose, float radius)
            : this(null, mass, localPose, radius)
        {
        }

        public SphereShapeProperties(string name, float mass, P.Pose localPose, float radius)
            : base(name, mass, localPose)
        {
            Radius = radius;
        }
    }

    [Flags]
    public enum WheelShapeBehavior
    {
        PEAK_TORQUE = 1,
    }

    /// <summary>
    /// Tire friction curve of a wheel (kept, not simulated).
    /// </summary>
    public class TireForceFunctionDescription
    {
        public float ExtremumSlip;
        public float ExtremumValue;
        public float AsymptoteSlip;
        public float AsymptoteValue;
        public float StiffnessFactor;
    }

    public class WheelShapeProperties : ShapeProperties
    {
        public float Radius;
        public float InnerRadius;
        public WheelShapeBehavior Flags;
        public TireForceFunctionDescription TireLateralForceFunction;
        public TireForceFunctionDescription TireLongitudalForceFunction;
        public float AxleSpeed;

        public WheelShapeProperties(string name, float mass, float radius)
            : base(name, mass, new P.Pose(new P.Vector3(0, 0, 0)))
        {
            Radius = radius;
        }
    }

    /// <summary>
    /// A physics shape; its State holds name, material, colour and pose local to its entity.
    /// </summary>
    public class Shape
    {
        private readonly ShapeProperties _state;

        protected Shape(ShapeProperties state)
        {
            _state = state;
        }

        public ShapeProperties State
        {
            get { return _state; }
        }
    }

    public class BoxShape : Shape
    {
        public BoxShape(BoxShapeProperties state)
            : base(state)
        {
        }

        public BoxShapeProperties BoxState
        {
            get { return (BoxShapeProperties)State; }
        }
    }

    public class SphereShape : Shape
    {
        public SphereShape(SphereShapeProperties state)
            : base(state)
        {
        }

        public SphereShapeProperties SphereState
        {
            get { return (SphereShapeProperties)State; }
        }
    }

    /// <summary>
    /// A convex hull of a mesh (no geometry here; raycasts and cameras ignore it).
    /// </summary>
    public class ConvexMeshShape : Shape
    {
        public ConvexMeshShape()
            : base(new ShapeProperties(null, 0, new P.Pose(new P.Vector3(0, 0, 0))))
        {
        }
    }

    /// <summary>
    /// A wheel; AxleSpeed is kept in WheelState and read back, nothing turns it.
    /// </summary>
    public class WheelShape : Shape
    {
        public WheelShape(WheelShapeProperties state)
            : base(state)
        {
        }

        public WheelShapeProperties WheelState
        {
            get { return (WheelShapeProperties)base.State; }
        }

        /// <summary>
        /// The wheel's properties (the same object as WheelState).
        /// </summary>
        public new WheelShapeProperties State
        {
            get { return WheelState; }
        }

        public float AxleSpeed
        {
            get { return WheelState.AxleSpeed; }
            set { WheelState.AxleSpeed = value; }
        }
    }

    /// <summary>
    /// An entity's shapes as registered with the physics engine.
    /// </summary>
    public class PhysicsEntity
    {
        internal readonly VisualEntity Owner;
        internal readonly List<Shape> Shapes;

        internal PhysicsEntity(VisualEntity owner, List<Shape> shapes)
        {
            Owner = owner;
            Shapes = shapes;
        }

        public int SolverIterationCount { get; set; }

        /// <summary>
        /// Reads the physics state back into the entity: nothing to read, nothing is simulated.
        /// </summary>
        public void UpdateState(bool updateChildren)
        {
        }
    }

    /// <summary>
    /// A 2D raycast: rays from StartAngle to EndAngle (degrees, every AngleIncrement) up to Range,
    /// from OriginPose.
    /// </summary>
    public class RaycastProperties
    {
        public float StartAngle { get; set; }
        public float EndAngle { get; set; }
        public float AngleIncrement { get; set; }
        public float Range { get; set; }
        public P.Pose OriginPose;
    }

    /// <summary>
    /// The nearest hit of one ray: the world point and the material of the shape hit.
    /// </summary>
    public class RaycastImpactPoint
    {
        public P.Vector4 Position;
        public MaterialProperties Material;
    }

    public class RaycastResult
    {
        public List<RaycastImpactPoint> ImpactPoints = new List<RaycastImpactPoint>();
    }

    /// <summary>
    /// Keeps the registered shapes; answers raycasts against the boxes among them. Nothing is
    /// simulated.
    /// </summary>
    public class PhysicsEngine
    {
        private readonly List<PhysicsEntity> _entities = new List<PhysicsEntity>();

        internal void Insert(PhysicsEntity entity)
        {
            _entities.Add(entity);
        }

        public void DeleteEntity(PhysicsEntity entity)
        {
            _entities.Remove(entity);
        }

        /// <summary>
        /// Casts the rays in the horizontal plane of OriginPose: the ray at angle a (degrees) goes
        /// along OriginPose.Orientation applied to (sin a, 0, cos a). Each ray that meets a
        /// registered box within Range (a box that holds the origin is not hit) gives one impact,
        /// the nearest. The result is in the returned port at once.
        /// </summary>
        public Port<RaycastResult> Raycast2D(RaycastProperties properties)
        {
            List<PlacedBox> boxes = PlacedBoxesBelow(float.PositiveInfinity);
            P.Quaternion q = properties.OriginPose.Orientation;
            X.Quaternion orientation = (q.X == 0 && q.Y == 0 && q.Z == 0 && q.W == 0)
                ? X.Quaternion.Identity
                : TypeConversion.ToXNA(q);
            X.Vector3 origin = TypeConversion.ToXNA(properties.OriginPose.Position);

            int rays = (int)System.Math.Floor((properties.EndAngle - properties.StartAngle) / properties.AngleIncrement + 1e-4) + 1;

            RaycastResult result = new RaycastResult();
            for (int i = 0; i < rays; i++)
            {
                double angle = (properties.StartAngle + i * properties.AngleIncrement) * System.Math.PI / 180;
                X.Vector3 direction = X.Vector3.Transform(new X.Vector3((float)System.Math.Sin(angle), 0, (float)System.Math.Cos(angle)), orientation);
                PlacedBox hit = null;
                float nearest = properties.Range;
                foreach (PlacedBox box in boxes)
                {
                    float t = box.Intersect(origin, direction);
                    if (t >= 0 && t <= nearest)
                    {
                        nearest = t;
                        hit = box;
                    }
                }
                if (hit != null)
                {
                    X.Vector3 point = origin + direction * nearest;
                    RaycastImpactPoint impact = new RaycastImpactPoint();
                    impact.Position = new P.Vector4(point.X, point.Y, point.Z, 1);
                    impact.Material = hit.Shape.State.Material;
                    result.ImpactPoints.Add(impact);
                }
            }

            Port<RaycastResult> port = new Port<RaycastResult>();
            port.Post(result);
            return port;
        }

        /// <summary>
        /// The registered boxes at their world place whose top is not above the given height.
        /// </summary>
        internal List<PlacedBox> PlacedBoxesBelow(float height)
        {
            List<PlacedBox> boxes = new List<PlacedBox>();
            foreach (PhysicsEntity entity in _entities)
            {
                X.Matrix world = entity.Owner.World;
                foreach (Shape shape in entity.Shapes)
                {
                    BoxShape box = shape as BoxShape;
                    if (box == null)
                        continue;
                    PlacedBox placed = new PlacedBox(box, world);
                    if (placed.Top <= height)
                        boxes.Add(placed);
                }
            }
            return boxes;
        }
    }

    /// <summary>
    /// A registered box at its world place: its local pose, then its entity's world transform.
    /// </summary>
    internal class PlacedBox
    {
        public readonly BoxShape Shape;
        public readonly float Top;
        private readonly X.Matrix _inverse;
        private readonly X.Vector3 _half;
        private readonly float _centreY;

        public PlacedBox(BoxShape shape, X.Matrix entityWorld)
        {
            Shape = shape;
            X.Matrix world = TypeConversion.ToMatrix(shape.BoxState.LocalPose) * entityWorld;
            _inverse = X.Matrix.Invert(world);
            P.Vector3 d = shape.BoxState.Dimensions;
            _half = new X.Vector3(d.X / 2, d.Y / 2, d.Z / 2);
            // Highest world y of the box: the centre plus each half-axis's vertical reach.
            Top = world.M42 + System.Math.Abs(world.M12) * _half.X + System.Math.Abs(world.M22) * _half.Y + System.Math.Abs(world.M32) * _half.Z;
            _centreY = world.M42;
        }

        /// <summary>
        /// Whether the world point (x, z) lies within the box's outline seen from above.
        /// </summary>
        public bool FootprintHolds(float x, float z)
        {
            X.Vector3 local = X.Vector3.Transform(new X.Vector3(x, _centreY, z), _inverse);
            return System.Math.Abs(local.X) <= _half.X && System.Math.Abs(local.Z) <= _half.Z;
        }

        /// <summary>
        /// Distance along the unit direction to where the ray enters the box; -1 when it misses or
        /// starts inside.
        /// </summary>
        public float Intersect(X.Vector3 origin, X.Vector3 direction)
        {
            X.Vector3 o = X.Vector3.Transform(origin, _inverse);
            X.Vector3 d = X.Vector3.Transform(direction, _inverse) - X.Vector3.Transform(X.Vector3.Zero, _inverse);
            if (System.Math.Abs(o.X) <= _half.X && System.Math.Abs(o.Y) <= _half.Y && System.Math.Abs(o.Z) <= _half.Z)
                return -1;
            float near = 0;
            float far = float.PositiveInfinity;
            if (!Slab(o.X, d.X, _half.X, ref near, ref far)
                || !Slab(o.Y, d.Y, _half.Y, ref near, ref far)
                || !Slab(o.Z, d.Z, _half.Z, ref near, ref far))
                return -1;
            return near;
        }

        private static bool Slab(float o, float d, float half, ref float near, ref float far)
        {
            if (System.Math.Abs(d) < 1e-9f)
                return System.Math.Abs(o) <= half;
            float t1 = (-half - o) / d;
            float t2 = (half - o) / d;
            if (t1 > t2)
            {
                float swap = t1;
                t1 = t2;
                t2 = swap;
            }
            near = System.Math.Max(near, t1);
            far = System.Math.Min(far, t2);
            return near <= far;
        }
    }
}
