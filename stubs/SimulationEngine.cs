// Stand-in for the simulation host of Microsoft Robotics Developer Studio (Microsoft.Robotics.Simulation.Engine):
// the engine port, frame updates, camera views and the conversions between PhysicalModel and XNA types. Plain
// replacement so the library runs here; there is no renderer and no physics simulation. The example host
// program drives it through SimulationEngine.GlobalInstancePort with Insert and Step; CurrentView and Clear are
// there for the tests to see and reset it.
using System.Collections.Generic;
using Microsoft.Robotics.Simulation.Physics;
using Microsoft.Xna.Framework.Graphics;
using P = Microsoft.Robotics.PhysicalModel;
using X = Microsoft.Xna.Framework;

namespace Microsoft.Robotics.Simulation.Engine
{
    /// <summary>
    /// The simulation engine; its one instance is reached through GlobalInstancePort.
    /// </summary>
    public class SimulationEngine
    {
        private static readonly SimulationEnginePort _port = new SimulationEnginePort();

        /// <summary>
        /// The engine's port: entities are inserted and the view is set through it.
        /// </summary>
        public static SimulationEnginePort GlobalInstancePort
        {
            get { return _port; }
        }
    }

    /// <summary>
    /// The engine's one scene: the inserted entities, the one graphics device and physics engine, the
    /// current camera view and the application time.
    /// </summary>
    public class SimulationEnginePort
    {
        private readonly GraphicsDevice _device = new GraphicsDevice();
        private readonly List<VisualEntity> _entities = new List<VisualEntity>();
        private PhysicsEngine _physicsEngine = new PhysicsEngine();
        private CameraView _currentView;
        private double _applicationTime;

        /// <summary>
        /// The view last given to Update(CameraView); null until then.
        /// </summary>
        public CameraView CurrentView
        {
            get { return _currentView; }
        }

        /// <summary>
        /// Initializes the entity (and through it its children) with the engine's graphics device and
        /// physics engine, and adds it to the entities that get a frame update on each Step.
        /// </summary>
        public void Insert(VisualEntity entity)
        {
            entity.Initialize(_device, _physicsEngine);
            _entities.Add(entity);
        }

        /// <summary>
        /// Makes the view the current camera view.
        /// </summary>
        public void Update(CameraView view)
        {
            _currentView = view;
        }

        /// <summary>
        /// Steps one frame of the given length in seconds: every inserted entity gets Update with
        /// ElapsedTime and ElapsedRealTime equal to it and ApplicationTime the total so far.
        /// </summary>
        public void Step(double seconds)
        {
            _applicationTime += seconds;
            FrameUpdate update = new FrameUpdate();
            update.ElapsedTime = seconds;
            update.ElapsedRealTime = seconds;
            update.ApplicationTime = _applicationTime;
            // A copy, so an entity inserted during the frame gets its first update next frame.
            foreach (VisualEntity entity in _entities.ToArray())
                entity.Update(update);
        }

        /// <summary>
        /// Forgets every entity, the view and the time, and starts a new empty physics engine.
        /// </summary>
        public void Clear()
        {
            _entities.Clear();
            _physicsEngine = new PhysicsEngine();
            _currentView = null;
            _applicationTime = 0;
        }
    }

    /// <summary>
    /// The times handed to every entity's Update for one frame, in seconds.
    /// </summary>
    public class FrameUpdate
    {
        public double ElapsedTime;
        public double ElapsedRealTime;
        public double ApplicationTime;
    }

    /// <summary>
    /// A camera view of the main window: where the eye is and what it looks at.
    /// </summary>
    public class CameraView
    {
        public P.Vector3 EyePosition;
        public P.Vector3 LookAtPoint;
    }

    /// <summary>
    /// Conversions between the PhysicalModel and XNA vector and quaternion types.
    /// </summary>
    public static class TypeConversion
    {
        public static X.Vector3 ToXNA(P.Vector3 v)
        {
            return new X.Vector3(v.X, v.Y, v.Z);
        }

        public static X.Quaternion ToXNA(P.Quaternion q)
        {
            return new X.Quaternion(q.X, q.Y, q.Z, q.W);
        }

        public static P.Vector3 FromXNA(X.Vector3 v)
        {
            return new P.Vector3(v.X, v.Y, v.Z);
        }

        public static P.Quaternion FromXNA(X.Quaternion q)
        {
            return new P.Quaternion(q.X, q.Y, q.Z, q.W);
        }

        /// <summary>
        /// The pose as a matrix: its orientation, then its position. A zero quaternion (the
        /// orientation of new Pose()) counts as no rotation.
        /// </summary>
        internal static X.Matrix ToMatrix(P.Pose pose)
        {
            P.Quaternion q = pose.Orientation;
            X.Matrix rotation = (q.X == 0 && q.Y == 0 && q.Z == 0 && q.W == 0)
                ? X.Matrix.Identity
                : X.Matrix.CreateFromQuaternion(ToXNA(q));
            return rotation * X.Matrix.CreateTranslation(ToXNA(pose.Position));
        }
    }

    /// <summary>
    /// Euler angles in degrees. The orientation for angles (X, Y, Z) is
    /// FromAxisAngle(X about x) * FromAxisAngle(Y about y) * FromAxisAngle(Z about z),
    /// the order the library's own pose helpers use.
    /// </summary>
    public static class UIMath
    {
        /// <summary>
        /// The Euler angles (degrees) of the orientation. X is kept within -90..90, so Y, the
        /// heading about the vertical axis, covers the full turn (-180..180).
        /// </summary>
        public static P.Vector3 QuaternionToEuler(P.Quaternion q)
        {
            double n = q.X * q.X + q.Y * q.Y + q.Z * q.Z + q.W * q.W;
            if (n == 0)
                return new P.Vector3(0, 0, 0);
            // Rotation matrix entries (column vectors) of the normalised quaternion.
            double s = 2 / n;
            double r00 = 1 - s * (q.Y * q.Y + q.Z * q.Z);
            double r01 = s * (q.X * q.Y - q.W * q.Z);
            double r02 = s * (q.X * q.Z + q.W * q.Y);
            double r10 = s * (q.X * q.Y + q.W * q.Z);
            double r11 = 1 - s * (q.X * q.X + q.Z * q.Z);
            double r12 = s * (q.Y * q.Z - q.W * q.X);
            double r22 = 1 - s * (q.X * q.X + q.Y * q.Y);

            double sy = System.Math.Max(-1.0, System.Math.Min(1.0, r02));
            double cy = System.Math.Sqrt(1 - sy * sy);
            // r22 = cos X * cos Y: taking cos Y with its sign keeps cos X >= 0.
            if (r22 < 0)
                cy = -cy;
            double x, y, z;
            if (System.Math.Abs(cy) < 1e-5)
            {
                // Y is +-90: only X + Z (or X - Z) is known; all of it goes to X.
                y = sy > 0 ? System.Math.PI / 2 : -System.Math.PI / 2;
                x = System.Math.Atan2(r10, r11) * (sy > 0 ? 1 : -1);
                z = 0;
            }
            else
            {
                x = System.Math.Atan2(-r12 / cy, r22 / cy);
                y = System.Math.Atan2(sy, cy);
                z = System.Math.Atan2(-r01 / cy, r00 / cy);
            }
            return new P.Vector3((float)(x * 180 / System.Math.PI), (float)(y * 180 / System.Math.PI), (float)(z * 180 / System.Math.PI));
        }

        /// <summary>
        /// The orientation for Euler angles in degrees (the inverse of QuaternionToEuler).
        /// </summary>
        internal static P.Quaternion EulerToQuaternion(P.Vector3 degrees)
        {
            float k = (float)(System.Math.PI / 180);
            return P.Quaternion.FromAxisAngle(1, 0, 0, degrees.X * k)
                * P.Quaternion.FromAxisAngle(0, 1, 0, degrees.Y * k)
                * P.Quaternion.FromAxisAngle(0, 0, 1, degrees.Z * k);
        }
    }

    /// <summary>
    /// Marks an entity that must be inserted as a child of another entity.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class RequiresParentAttribute : System.Attribute
    {
    }

    /// <summary>
    /// Rendering hints of an entity.
    /// </summary>
    [System.Flags]
    public enum VisualEntityProperties
    {
        DisableBackfaceCulling = 1,
        Large = 2,
        Translucent = 4,
    }

    /// <summary>
    /// How a mesh environment entity builds its physics from the mesh.
    /// </summary>
    public enum MeshEntityType
    {
        Converted,
        Physics,
    }

    /// <summary>
    /// Where a sprite's pivot is.
    /// </summary>
    public enum SpritePivotType
    {
        Center,
    }

    /// <summary>
    /// Whether a sprite is placed relative to its parent or in world coordinates.
    /// </summary>
    public enum SpritePositioningType
    {
        Relative,
        Absolute,
    }

    /// <summary>
    /// A shader effect of the renderer (there is none here).
    /// </summary>
    public class CachedEffect
    {
    }

    /// <summary>
    /// The renderer's transforms handed to Render (there is no renderer here).
    /// </summary>
    public class MatrixTransforms
    {
    }

    /// <summary>
    /// A colour (red, green, blue, alpha).
    /// </summary>
    public struct ColorValue
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public ColorValue(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
    }
}
