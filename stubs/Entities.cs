// Stand-in for the entity classes of Microsoft Robotics Developer Studio's simulation engine
// (Microsoft.Robotics.Simulation.Engine): VisualEntity and the derived entities the library uses. Plain
// replacement so the library runs here: an entity keeps its pose in State.Pose (a child's pose is local to its
// parent), Initialize and Update reach the children, a named mesh becomes one empty mesh with one material and
// one texture slot (no file is read, nothing is drawn), and the physics shapes are only registered for
// raycasts and cameras; nothing moves by itself.
using System.Collections.Generic;
using Microsoft.Ccr.Core;
using Microsoft.Robotics.Simulation.Physics;
using Microsoft.Xna.Framework.Graphics;
using P = Microsoft.Robotics.PhysicalModel;
using X = Microsoft.Xna.Framework;

namespace Microsoft.Robotics.Simulation.Engine
{
    /// <summary>
    /// The state of an entity: its name, pose (local to the parent for a child), mass, assets and
    /// physics shapes.
    /// </summary>
    public class EntityState
    {
        public string Name;
        public P.Pose Pose = new P.Pose(new P.Vector3(0, 0, 0));
        public MassDensity MassDensity = new MassDensity();
        public RenderingAssets Assets = new RenderingAssets();
        public List<Shape> PhysicsPrimitives = new List<Shape>();
        public EntitySimulationModifiers Flags;
    }

    /// <summary>
    /// Mass properties of an entity (kept, not simulated).
    /// </summary>
    public class MassDensity
    {
        public float Mass;
        public P.Pose MassLocalPose;
        public P.Pose CenterOfMass;
    }

    /// <summary>
    /// The files an entity names for its look (kept, not read).
    /// </summary>
    public class RenderingAssets
    {
        public string Mesh;
        public string DefaultTexture;
    }

    /// <summary>
    /// One rendering material of a mesh.
    /// </summary>
    public class RenderingMaterial
    {
        public ColorValue DiffuseColor;
        public ColorValue EmissiveColor;
        public ColorValue SpecularColor;
        public ColorValue AmbientColor;
    }

    /// <summary>
    /// A mesh of an entity: one rendering material and one texture slot (null until set). No
    /// geometry is kept.
    /// </summary>
    public class VisualEntityMesh
    {
        private readonly RenderingMaterial[] _renderingMaterials = { new RenderingMaterial() };
        private readonly Texture2D[] _textures = new Texture2D[1];

        /// <summary>
        /// A flat mesh of the given width and height (a sprite's quad).
        /// </summary>
        public VisualEntityMesh(GraphicsDevice device, float width, float height)
        {
        }

        public RenderingMaterial[] RenderingMaterials
        {
            get { return _renderingMaterials; }
        }

        public Texture2D[] Textures
        {
            get { return _textures; }
        }

        /// <summary>
        /// A convex physics shape for the mesh (no geometry: it is not used by raycasts).
        /// </summary>
        public static ConvexMeshShape CreateConvexMeshShape(VisualEntityMesh mesh, string meshResource, float scale)
        {
            return new ConvexMeshShape();
        }
    }

    /// <summary>
    /// An entity of the simulation: a pose, children, meshes and physics shapes.
    /// </summary>
    public class VisualEntity
    {
        /// <summary>
        /// Which pass Render is called for.
        /// </summary>
        public enum RenderMode
        {
            Normal,
        }

        private readonly EntityState _state = new EntityState();
        private readonly List<VisualEntity> _children = new List<VisualEntity>();
        private readonly List<VisualEntityMesh> _meshes = new List<VisualEntityMesh>();
        private GraphicsDevice _device;
        private bool _initialized;

        public EntityState State
        {
            get { return _state; }
        }

        /// <summary>
        /// The same object as State.
        /// </summary>
        public EntityState EntityState
        {
            get { return _state; }
        }

        public string InitError { get; set; }
        public bool HasBeenInitialized { get; set; }
        public VisualEntityProperties Flags { get; set; }
        public VisualEntity Parent { get; set; }
        public CachedEffect Effect { get; set; }
        public P.Vector3 MeshRotation { get; set; }
        public P.Vector3 MeshTranslation { get; set; }
        public P.Vector3 MeshScale { get; set; }

        /// <summary>
        /// The physics engine given to Initialize or CreateAndInsertPhysicsEntity.
        /// </summary>
        public PhysicsEngine PhysicsEngine { get; private set; }

        /// <summary>
        /// The entity's shapes as registered with the physics engine; null until
        /// CreateAndInsertPhysicsEntity.
        /// </summary>
        public PhysicsEntity PhysicsEntity { get; private set; }

        public List<VisualEntity> Children
        {
            get { return _children; }
        }

        public List<VisualEntityMesh> Meshes
        {
            get { return _meshes; }
        }

        /// <summary>
        /// State.Pose.Position (local to the parent for a child).
        /// </summary>
        public X.Vector3 Position
        {
            get { return TypeConversion.ToXNA(_state.Pose.Position); }
            set { _state.Pose.Position = TypeConversion.FromXNA(value); }
        }

        /// <summary>
        /// State.Pose.Orientation as Euler angles in degrees (see UIMath).
        /// </summary>
        public X.Vector3 Rotation
        {
            get { return TypeConversion.ToXNA(UIMath.QuaternionToEuler(_state.Pose.Orientation)); }
            set { _state.Pose.Orientation = UIMath.EulerToQuaternion(TypeConversion.FromXNA(value)); }
        }

        /// <summary>
        /// The world transform: the orientation, then the position, then the parent's world transform.
        /// </summary>
        public X.Matrix World
        {
            get
            {
                X.Matrix world = TypeConversion.ToMatrix(_state.Pose);
                if (Parent != null)
                    world = world * Parent.World;
                return world;
            }
        }

        /// <summary>
        /// Makes the entity a child of this one; it is initialized now if this one already is.
        /// </summary>
        public void InsertEntity(VisualEntity entity)
        {
            entity.Parent = this;
            _children.Add(entity);
            if (_initialized)
                entity.Initialize(_device, PhysicsEngine);
        }

        /// <summary>
        /// Keeps the physics engine, creates the meshes if there are none yet and initializes the
        /// children.
        /// </summary>
        public virtual void Initialize(GraphicsDevice device, PhysicsEngine physicsEngine)
        {
            _device = device;
            PhysicsEngine = physicsEngine;
            if (_meshes.Count == 0)
                LoadResources(device);
            foreach (VisualEntity child in _children.ToArray())
                child.Initialize(device, physicsEngine);
            _initialized = true;
            HasBeenInitialized = true;
        }

        /// <summary>
        /// Replaces the meshes with one mesh when the entity names a mesh or is a shape entity; no
        /// file is read.
        /// </summary>
        public void LoadResources(GraphicsDevice device)
        {
            if (string.IsNullOrEmpty(_state.Assets.Mesh) && !(this is SingleShapeEntity) && !(this is MultiShapeEntity))
                return;
            _meshes.Clear();
            _meshes.Add(new VisualEntityMesh(device, 1, 1));
        }

        /// <summary>
        /// Registers the entity's shapes with the physics engine (again, if they already were).
        /// </summary>
        public void CreateAndInsertPhysicsEntity(PhysicsEngine physicsEngine)
        {
            if (PhysicsEntity != null)
                physicsEngine.DeleteEntity(PhysicsEntity);
            PhysicsEngine = physicsEngine;
            List<Shape> shapes = new List<Shape>();
            CollectShapes(shapes);
            PhysicsEntity = new PhysicsEntity(this, shapes);
            physicsEngine.Insert(PhysicsEntity);
        }

        /// <summary>
        /// Adds the shapes CreateAndInsertPhysicsEntity registers: State.PhysicsPrimitives, and
        /// those of the shape entities.
        /// </summary>
        internal virtual void CollectShapes(List<Shape> shapes)
        {
            foreach (Shape shape in _state.PhysicsPrimitives)
                if (shape != null)
                    shapes.Add(shape);
        }

        /// <summary>
        /// Updates the children.
        /// </summary>
        public virtual void Update(FrameUpdate update)
        {
            foreach (VisualEntity child in _children.ToArray())
                child.Update(update);
        }

        /// <summary>
        /// Draws nothing: the renderer is not rebuilt.
        /// </summary>
        public virtual void Render(RenderMode renderMode, MatrixTransforms transforms, CameraEntity currentCamera)
        {
        }

        /// <summary>
        /// Removes the entity's shapes from the physics engine.
        /// </summary>
        public virtual void Dispose()
        {
            if (PhysicsEntity != null && PhysicsEngine != null)
                PhysicsEngine.DeleteEntity(PhysicsEntity);
            PhysicsEntity = null;
        }
    }

    /// <summary>
    /// An entity with one physics shape, registered when it is initialized.
    /// </summary>
    public class SingleShapeEntity : VisualEntity
    {
        private readonly Shape _shape;

        public SingleShapeEntity()
        {
        }

        public SingleShapeEntity(Shape shape, P.Vector3 initialPos)
        {
            _shape = shape;
            State.Pose = new P.Pose(initialPos);
        }

        public override void Initialize(GraphicsDevice device, PhysicsEngine physicsEngine)
        {
            base.Initialize(device, physicsEngine);
            CreateAndInsertPhysicsEntity(physicsEngine);
        }

        internal override void CollectShapes(List<Shape> shapes)
        {
            base.CollectShapes(shapes);
            if (_shape != null)
                shapes.Add(_shape);
        }
    }

    /// <summary>
    /// An entity made of boxes, registered when it is initialized.
    /// </summary>
    public class MultiShapeEntity : VisualEntity
    {
        public List<BoxShape> BoxShapes { get; set; }

        public override void Initialize(GraphicsDevice device, PhysicsEngine physicsEngine)
        {
            base.Initialize(device, physicsEngine);
            CreateAndInsertPhysicsEntity(physicsEngine);
        }

        internal override void CollectShapes(List<Shape> shapes)
        {
            base.CollectShapes(shapes);
            if (BoxShapes != null)
                foreach (BoxShape box in BoxShapes)
                    if (box != null)
                        shapes.Add(box);
        }
    }

    /// <summary>
    /// An entity shown by a mesh file, with an optional physics shape registered when it is
    /// initialized.
    /// </summary>
    public class TriangleMeshEnvironmentEntity : VisualEntity
    {
        public MeshEntityType MeshEntityType { get; set; }

        public TriangleMeshEnvironmentEntity()
        {
        }

        public TriangleMeshEnvironmentEntity(P.Vector3 initialPos, string meshResource, Shape physicsShape)
        {
            State.Pose = new P.Pose(initialPos);
            State.Assets.Mesh = meshResource;
            if (physicsShape != null)
                State.PhysicsPrimitives.Add(physicsShape);
        }

        public override void Initialize(GraphicsDevice device, PhysicsEngine physicsEngine)
        {
            base.Initialize(device, physicsEngine);
            CreateAndInsertPhysicsEntity(physicsEngine);
        }
    }

    /// <summary>
    /// Like TriangleMeshEnvironmentEntity, for a mesh simplified to a convex hull.
    /// </summary>
    public class SimplifiedConvexMeshEnvironmentEntity : TriangleMeshEnvironmentEntity
    {
        public SimplifiedConvexMeshEnvironmentEntity()
        {
        }

        public SimplifiedConvexMeshEnvironmentEntity(P.Vector3 initialPos, string meshResource, Shape physicsShape)
            : base(initialPos, meshResource, physicsShape)
        {
        }
    }

    /// <summary>
    /// A wheel; its shape holds the axle speed the robot code ramps (nothing turns it).
    /// </summary>
    public class WheelEntity : VisualEntity
    {
        private readonly WheelShape _wheel;

        public WheelEntity(WheelShapeProperties wheelShape)
        {
            _wheel = new WheelShape(wheelShape);
        }

        public WheelShape Wheel
        {
            get { return _wheel; }
        }
    }

    /// <summary>
    /// A sonar sensor placed at a pose (it does not sense anything here).
    /// </summary>
    public class SonarEntity : VisualEntity
    {
        public SonarEntity(P.Pose pose, float width, int samples, float range)
        {
            State.Pose = pose;
        }
    }

    /// <summary>
    /// A camera. It does not render: CaptureScene reads the colours of the registered boxes under
    /// its eye (see CaptureScene).
    /// </summary>
    public class CameraEntity : VisualEntity
    {
        /// <summary>
        /// How the camera is attached.
        /// </summary>
        public enum CameraModelType
        {
            AttachedChild,
        }

        private readonly int _width;
        private readonly int _height;
        private readonly float _fieldOfView;

        public CameraEntity(int viewSizeX, int viewSizeY, float viewAngle)
        {
            _width = viewSizeX;
            _height = viewSizeY;
            _fieldOfView = viewAngle;
        }

        public float Near { get; set; }
        public float Far { get; set; }
        public bool IsRealTimeCamera { get; set; }
        public CameraModelType CameraModel { get; set; }
        public CachedEffect LensEffect { get; set; }

        /// <summary>
        /// The camera's world position.
        /// </summary>
        public X.Vector3 Eye
        {
            get
            {
                X.Matrix world = World;
                return new X.Vector3(world.M41, world.M42, world.M43);
            }
        }

        /// <summary>
        /// Posts width * height pixels 0x00RRGGBB at once. The image is the floor seen straight down
        /// from the eye, not aligned with the camera: a grid as wide as the view angle spans at the
        /// eye's height over the surface under it, in world x (columns) and z (rows); each pixel is
        /// the DiffuseColor of the topmost registered box below the eye whose footprint holds the
        /// pixel's point, black where there is none.
        /// </summary>
        public void CaptureScene(PortSet<int[], System.Exception> result)
        {
            X.Vector3 eye = Eye;
            List<PlacedBox> boxes = PhysicsEngine.PlacedBoxesBelow(eye.Y);

            PlacedBox under = Topmost(boxes, eye.X, eye.Z);
            float height = eye.Y - (under != null ? under.Top : 0);
            float span = 2 * height * (float)System.Math.Tan(_fieldOfView / 2);

            int[] pixels = new int[_width * _height];
            for (int row = 0; row < _height; row++)
            {
                float z = eye.Z + ((row + 0.5f) / _height - 0.5f) * span * _height / _width;
                for (int col = 0; col < _width; col++)
                {
                    float x = eye.X + ((col + 0.5f) / _width - 0.5f) * span;
                    PlacedBox box = Topmost(boxes, x, z);
                    if (box != null)
                        pixels[row * _width + col] = ToPixel(box.Shape.State.DiffuseColor);
                }
            }
            result.Post(pixels);
        }

        private static PlacedBox Topmost(List<PlacedBox> boxes, float x, float z)
        {
            PlacedBox top = null;
            foreach (PlacedBox box in boxes)
                if ((top == null || box.Top > top.Top) && box.FootprintHolds(x, z))
                    top = box;
            return top;
        }

        private static int ToPixel(P.Vector4 color)
        {
            return (ToByte(color.X) << 16) | (ToByte(color.Y) << 8) | ToByte(color.Z);
        }

        private static int ToByte(float value)
        {
            int b = (int)(value * 255 + 0.5f);
            return b < 0 ? 0 : b > 255 ? 255 : b;
        }
    }
}
