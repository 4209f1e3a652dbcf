/*
 * Simulates a small wheeled robot as a physics-backed visual entity with two layouts selected by
 * DIY_Type: a differential drive (two driven wheels, a sphere caster and a convex chassis built
 * from a mesh) and an omni drive (four wheels on a chassis built from box shapes). Initialize
 * calls ProgrammaticallyBuildModel to add collision shapes, create the physics entity and
 * construct any missing wheels, then parents and initializes the wheel child entities; any
 * exception is recorded in InitError instead of propagating. The speed setters only store
 * per-wheel target velocities. Each Update then applies a queued pose and calls SetWheelSpeed,
 * which ramps every wheel's axle speed toward its scaled and clamped target by Acceleration times
 * the elapsed time. Render draws the wheel children with the camera's lens effect swapped in
 * temporarily.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing.Design;
using System.IO;
using System.Runtime.CompilerServices;

using Microsoft.Robotics.Simulation;
using Microsoft.Robotics.Simulation.Engine;
using Microsoft.Robotics.Simulation.Physics;
using W3C.Soap;
using System.ComponentModel.Design;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Robotics.PhysicalModel;
using xna = Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CS.Base.RobotDesign;

namespace CS.Rescue.Lib
{
    /// <summary>
    /// Visual entity for a wheeled robot.
    /// </summary>
    [DataContract]
    [Editor(typeof(Microsoft.Robotics.Simulation.GenericObjectEditor), typeof(UITypeEditor))]
    [System.ComponentModel.Browsable(false)]
    public class DIY_WheelRobot_Entity : VisualEntity
    {   
        /// <summary>
        /// Mass given to every wheel created by ConstructWheels; this class reads it but never
        /// assigns it.
        /// </summary>
        protected float DIY_WHEEL_MASS;

        /// <summary>
        /// Radius of every wheel; it also drives the wheel mesh scale and translation in
        /// ConstructWheels.
        /// </summary>
        protected float DIY_WHEEL_RADIUS;

        /// <summary>
        /// Local position of the left wheel, used by both layouts.
        /// </summary>
        protected Vector3 DIY_LEFT_WHEEL_POSITION;

        protected Vector3 DIY_RIGHT_WHEEL_POSITION;

        /// <summary>
        /// Local position of the back wheel; omni layout only, where the pose is also turned about
        /// 1.57 rad around Y.
        /// </summary>
        protected Vector3 DIY_BACK_WHEEL_POSITION;

        /// <summary>
        /// Local position of the front wheel; omni layout only, turned like the back wheel.
        /// </summary>
        protected Vector3 DIY_FRONT_WHEEL_POSITION;

        /// <summary>
        /// Center of the caster sphere, used only by the differential layout.
        /// </summary>
        protected Vector3 DIY_CASTER_WHEEL_POSITION;

        /// <summary>
        /// Caster sphere radius; if it is at or below float.Epsilon when the model is built, it is
        /// replaced with 0.05.
        /// </summary>
        protected float DIY_CASTER_WHEEL_RADIUS;

       public float MASS;

        /// <summary>
        /// Mesh path for the omni wheels; whether the file exists decides if the right, front and
        /// back meshes get extra rotations.
        /// </summary>
        private string _wheelMesh;

        private string _InterfaceFile;

        /// <summary>
        /// Defaults to 0, and SetWheelSpeed multiplies every target by it, so all wheels ramp
        /// toward 0 until it is set.
        /// </summary>
        private float _SpeedScaling;

        /// <summary>
        /// Wheel children stay null until ConstructWheels runs or a value is assigned through the
        /// property; front and back are only created for the omni layout.
        /// </summary>
        private WheelEntity _rightWheel;

        private WheelEntity _leftWheel = null;

        private WheelEntity _backWheel = null;

        private WheelEntity _frontWheel = null;

        /// <summary>
        /// A spherical shape
        /// </summary>
        private SphereShape _casterWheelShape = null;

        /// <summary>
        /// Marks a pose queued by SetPose that the next Update has not applied yet.
        /// </summary>
        bool bSetPose = false;
        /// <summary>
        /// Queued position, also returned by GetNewPos and, while pending, by GetPosition.
        /// </summary>
        xna.Vector3 newPos = new xna.Vector3();
        /// <summary>
        /// Queued rotation, assigned to Rotation on the next Update.
        /// </summary>
        xna.Vector3 newRot = new xna.Vector3();
        /// <summary>
        /// Only stores the pose; the entity moves at the start of the next Update, so a caller that
        /// reads Position before then still sees the old value.
        /// </summary>
        public void SetPose(xna.Vector3 pos, xna.Vector3 rot)
        {
            bSetPose = true;
            newRot = rot;
            newPos = pos;
            
        }


        /// <summary>
        /// Returns the last requested position even after it has been applied, or the zero vector
        /// if SetPose was never called.
        /// </summary>
        public xna.Vector3 GetNewPos()
        {
            return newPos;
        }


        #region Robot param
        /// <summary>
        /// Selects the layout; a value other than DIY_WHEELED or DIY_OMNI skips every layout branch
        /// during build, wheel setup and update.
        /// </summary>
        private RobotType _DIY_Type;

        /// <summary>
        /// Must be set before Initialize, because ProgrammaticallyBuildModel and ConstructWheels
        /// branch on it.
        /// </summary>
        [DataMember]
        public RobotType DIY_Type
        {
            get
            {
                return this._DIY_Type;
            }
            set 
            {
                this._DIY_Type = value;  
            }
        }
        #endregion //robot param

        #region param


        /// <summary>
        /// Read only by the omni branch of ConstructWheels; differential wheels use a fixed mesh
        /// path.
        /// </summary>
        [DataMember]
        public string WheelMesh
        {
            get
            {
                return this._wheelMesh;
            }
            set 
            {
                this._wheelMesh = value;  
            }
        }

        [DataMember]
        public string InterfaceFile
        {
            get
            {
                return this._InterfaceFile;
            }
            set
            {
                this._InterfaceFile = value;
            }
        }

        /// <summary>
        /// True if the drive is enabled
        /// </summary>
        [DataMember]
        [Description("True if the drive mechanism is enabled.")]
        public bool IsEnabled
        {
            get
            {
                return this._isEnabled;
            }
            set
            {
                this._isEnabled = value;
            }
        }
        /// <summary>
        /// Defaults to true; when false, both update paths force every axle speed to 0 after the
        /// ramp, on every frame.
        /// </summary>
        private bool _isEnabled = true;

        /// <summary>
        /// Scaling factor applied to motor torque requests
        /// </summary>
        [DataMember]
        [Description("Scaling factor to apply to motor torgue requests.")]
        public float SpeedScaling
        {
            get
            {
                return this._SpeedScaling;
            }
            set
            {
                this._SpeedScaling = value;
            }
        }

        /// <summary>
        /// If both this and LeftWheel are non-null at build time, ConstructWheels is skipped and
        /// these instances are used as given.
        /// </summary>
        [DataMember]
        [Description("Right wheel child entity.")]
        public WheelEntity RightWheel
        {
            get
            {
                return this._rightWheel;
            }
            set
            {
                this._rightWheel = value;
            }
        }

        /// <summary>
        /// Left wheel child entity
        /// </summary>
        [DataMember]
        [Description("Left wheel child entity.")]
        public WheelEntity LeftWheel
        {
            get
            {
                return this._leftWheel;
            }
            set
            {
                this._leftWheel = value;
            }
        }

        /// <summary>
        /// Created only for the omni layout; SetWheelSpeed and Dispose skip it when it is null.
        /// </summary>
        [DataMember]
        [Description("Back wheel child entity.")]
        public WheelEntity backWheel
        {
            get
            {
                return this._backWheel;
            }
            set
            {
                this._backWheel = value;
            }
        }

        [DataMember]
        [Description("Front wheel child entity.")]
        public WheelEntity frontWheel
        {
            get
            {
                return this._frontWheel;
            }
            set
            {
                this._frontWheel = value;
            }
        }

        /// <summary>
        /// chassis collision shape
        /// </summary>
        private ConvexMeshShape _conveMeshShape = null;
        /// <summary>
        /// chassis collision shape
        /// </summary>
        [DataMember]
        [Description("The Chasis Shape.")]
        [Category("Shapes")]
        public ConvexMeshShape conveMeshShape
        {
            get { return _conveMeshShape; }
            set { _conveMeshShape = value; }
        }

        /// <summary>
        /// List of box shapes that make up the entity.
        /// </summary>
        private List<BoxShape> _chassisShapes = new List<BoxShape>();

        /// <summary>
        /// List of box shapes that make up the entity.
        /// </summary>
        [DataMember]
        [Description("List of box shapes that make up the entity.")]
        [Category("Shapes")]
        public List<BoxShape> chassisShapes
        {
            // For the omni layout, each box is added as a collision primitive, and the local pose
            // of the first box becomes the center of mass, so the list must hold at least one box.
            get { return _chassisShapes; }
            set { _chassisShapes = value; }
        }

        /// <summary>
        /// If already set when the differential model is built, this shape is reused rather than
        /// rebuilt.
        /// </summary>
        [DataMember]
        [Description("Caster wheel physics shape.")]
        public SphereShape CasterWheelShape
        {
            get
            {
                return _casterWheelShape;
            }
            set
            {
                _casterWheelShape = value;
            }
        }


        private double _rotateDegreesAngleThreshold = 0.2f;
        /// <summary>
        /// Threshold for stopping scheduled rotation
        /// </summary>
        [DataMember]
        [Description("Threshold for stopping scheduled rotation")]
        public double RotateDegreesAngleThreshold
        {
            get
            {
                return _rotateDegreesAngleThreshold;
            }
            set
            {
                _rotateDegreesAngleThreshold = value;
            }
        }

        #endregion //param



        #region construct param
        /// <summary>
        /// Chooses the BNR chassis mesh instead of the Tribot one, and shrinks the differential
        /// wheel meshes (factor 0.6 left, 0.8 right).
        /// </summary>
        public bool bBotNRoll = false;

        #endregion //construct param

        #region variables


        private float _MaxSpeed = 5f;

        /// <summary>
        /// Axle speed change per second used by SetWheelSpeed; with 60 and a 0.05 s frame, a wheel
        /// changes by at most 3 per frame.
        /// </summary>
        private float _Acceleration = 60f;

        /// <summary>
        /// Target velocities written by the speed setters and consumed by SetWheelSpeed on every
        /// Update.
        /// </summary>
        private float _leftTargetVelocity = 0f;
        private float _rightTargetVelocity = 0f;

        /// <summary>
        /// Used only by UpdateOmnibot, which feeds the front target to the back wheel and the back
        /// target to the front wheel.
        /// </summary>
        private float _frontTargetVelocity = 0f;
        private float _backTargetVelocity = 0f;

        /// <summary>
        /// Range applied by ValidateWheelVelocity after SpeedScaling has been multiplied in.
        /// </summary>
        private const float MAX_VELOCITY = 36;
        private const float MIN_VELOCITY = -36;

        /// <summary>
        /// One-shot flag set by SetSpeedAvata when both speeds are zero; UpdateTribot zeroes both
        /// axles on the next frame and clears it.
        /// </summary>
        bool bStopRobot = false;

        #endregion//variables

        #region construct and init

        /// <summary>
        /// default c'tor
        /// </summary>
        public DIY_WheelRobot_Entity()
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="device"></param>
        /// <param name="physicsEngine"></param>
        public override void Initialize(GraphicsDevice device, PhysicsEngine physicsEngine)
        {
            // Any exception during build or wheel setup deletes the physics entity if one exists,
            // marks the entity uninitialized and stores the exception text.
            try
            {
                // Clears the error from any earlier attempt before building again.
                this.InitError = string.Empty;
                // Adds collision shapes, creates the physics entity and constructs the wheels if
                // they are missing, so the wheel fields used below are set.
                ProgrammaticallyBuildModel(device, physicsEngine);
                if (DIY_Type == RobotType.DIY_WHEELED)
                {
                    _leftWheel.Parent = this;
                    // Resets each differential wheel to the identity orientation before it is
                    // initialized.
                    _leftWheel.Wheel.State.LocalPose.Orientation = new Quaternion(0f, 0f, 0f, 1.0f);
                    _leftWheel.Initialize(device, this.PhysicsEngine);

                    _rightWheel.Parent = this;
                    _rightWheel.Wheel.State.LocalPose.Orientation = new Quaternion(0f, 0f, 0f, 1.0f);
                    _rightWheel.Initialize(device, physicsEngine);
                }
                else
                    if (DIY_Type == RobotType.DIY_OMNI)
                    {
                        _leftWheel.Parent = this;
                        _leftWheel.Wheel.State.LocalPose.Orientation = new Quaternion(0f, 0f, 0f, 1.0f);
                        _leftWheel.Initialize(device, this.PhysicsEngine);

                        _rightWheel.Parent = this;
                        _rightWheel.Wheel.State.LocalPose.Orientation = new Quaternion(0f, 0f, 0f, 1.0f);
                        _rightWheel.Initialize(device, physicsEngine);

                        _frontWheel.Parent = this;
                        // Turns the front and back wheels about 1.57 rad around Y, the same turn
                        // ConstructWheels put in their local poses.
                        _frontWheel.Wheel.State.LocalPose.Orientation = Quaternion.FromAxisAngle(0f, 1f, 0f, 1.57f);
                        _frontWheel.Initialize(device, this.PhysicsEngine);

                        _backWheel.Parent = this;
                        _backWheel.Wheel.State.LocalPose.Orientation = Quaternion.FromAxisAngle(0f, 1f, 0f, 1.57f);
                        _backWheel.Initialize(device, physicsEngine);
                    }

                // Places the mass frame 0.2 above the entity origin on Y.
                this.State.MassDensity.MassLocalPose = new Pose(new Vector3(0.0f,0.2f, 0.0f));

                // Base initialization runs last, after the physics entity and the wheel children
                // exist.
                base.Initialize(device, physicsEngine);

            }
            catch (Exception e)
            {
                // Removes a partially created physics entity so a failed build does not leave it
                // in the engine.
                if (this.PhysicsEntity != null)
                    this.PhysicsEngine.DeleteEntity(this.PhysicsEntity);

                // Failed initialization; indicate in HasBeenInitialized property.
                this.HasBeenInitialized = false;
                this.InitError = e.ToString();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="device"></param>
        /// <param name="physicsEngine"></param>
        private void AddTribotChassis_RP(GraphicsDevice device, PhysicsEngine physicsEngine)
        {
            //save the original shape
            string strOriginal = this.State.Assets.Mesh;

            //add tribot chassis
            this.State.Assets.Mesh = "Rescue\\BNR_LOV.bos";
            // LoadResources loads whatever State.Assets.Mesh names, so the chassis mesh path is
            // swapped in temporarily to fill Meshes for the collision shape.
            LoadResources(device);
            // If the mesh did not load, no chassis shapes are added, but the mesh is still
            // restored and the physics entity is still created.
            if (Meshes.Count >= 1)
            {
                _conveMeshShape = Microsoft.Robotics.Simulation.Engine.VisualEntityMesh.CreateConvexMeshShape(Meshes[0], this.State.Assets.Mesh,0.5f);
                _conveMeshShape.State.Material = new MaterialProperties("New chassis", 0, 0.25f, 0.5f);
                _conveMeshShape.State.Name = "chassis";

    
                this.State.PhysicsPrimitives.Add(_conveMeshShape);

                
                // Box of mass 1.0 and size 0.06 x 0.03 x 0.04, centered 0.03 up and 0.028 back,
                // added alongside the convex shape.
                BoxShapeProperties chassisTrailerProp = new BoxShapeProperties(1.0f,
                                                            new Pose(new Vector3(0.00f, 0.03f, -0.028f)),
                                                            new Vector3(0.06f, 0.03f, 0.04f));
                BoxShape chassisTrailerShape = new BoxShape(chassisTrailerProp);
                this.State.PhysicsPrimitives.Add(chassisTrailerShape);

            }
            //load back the original shape
            this.State.Assets.Mesh = strOriginal;
            // Empties the mesh list so the chassis mesh loaded here is not kept after the original
            // mesh path is restored.
            Meshes.Clear();

            // Creates the physics entity from State.PhysicsPrimitives, so every shape must already
            // be in that list; this is why the caster is added before this method is called.
            base.CreateAndInsertPhysicsEntity(physicsEngine);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="device"></param>
        /// <param name="physicsEngine"></param>
        private void AddTribotChassis(GraphicsDevice device, PhysicsEngine physicsEngine)
        {
            //save the original shape
            string strOriginal = this.State.Assets.Mesh;

            //add tribot chassis
            this.State.Assets.Mesh = "Rescue\\Tribot_LOV.bos";
            // Same steps as AddTribotChassis_RP, with the Tribot mesh, a 0.1 convex-shape argument
            // and a smaller box.
            LoadResources(device);
            if (Meshes.Count >= 1)
            {
                _conveMeshShape = Microsoft.Robotics.Simulation.Engine.VisualEntityMesh.CreateConvexMeshShape(Meshes[0], this.State.Assets.Mesh, 0.1f);
                _conveMeshShape.State.Material = new MaterialProperties("New chassis", 0, 0.25f, 0.5f);
                _conveMeshShape.State.Name = "chassis";

                
                // Box of mass 1.0 and size 0.02 x 0.01 x 0.02, centered 0.03 above the origin.
                BoxShapeProperties chassisTrailerProp = new BoxShapeProperties(1.0f,
                                                            new Pose(new Vector3(0.00f, 0.03f, 0.0f)),
                                                            new Vector3(0.02f, 0.01f, 0.02f));
                BoxShape chassisTrailerShape = new BoxShape(chassisTrailerProp);



                this.State.PhysicsPrimitives.Add(_conveMeshShape);
                this.State.PhysicsPrimitives.Add(chassisTrailerShape);

            }
            //load back the original shape
            this.State.Assets.Mesh = strOriginal;
            Meshes.Clear();

            // Creates the physics entity only after the caster, convex and box shapes are all
            // listed.
            base.CreateAndInsertPhysicsEntity(physicsEngine);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="device"></param>
        /// <param name="physicsEngine"></param>
        public void ProgrammaticallyBuildModel(GraphicsDevice device, PhysicsEngine physicsEngine)
        {           
     
            // Differential layout: caster, then chassis and physics entity, then the wheels.
            if (DIY_Type == RobotType.DIY_WHEELED)
            {
                if (_casterWheelShape == null)
                {
                    // Example: a caster radius of 0 becomes 0.05 before the sphere is built.
                    if (DIY_CASTER_WHEEL_RADIUS <= float.Epsilon)
                        DIY_CASTER_WHEEL_RADIUS = 0.05f;
                    ConstructCasterWheelShape();
                }
                // The caster is added whether it was just built or reused.
                this.State.PhysicsPrimitives.Add(_casterWheelShape);



                if (bBotNRoll)
                    AddTribotChassis_RP(device,physicsEngine);
                else
                    AddTribotChassis(device, physicsEngine);

                // PhysicsEntity exists only after the chassis method has called
                // CreateAndInsertPhysicsEntity, so this setting must follow it.
                this.PhysicsEntity.SolverIterationCount = 64;

                // If either wheel is missing, both are rebuilt.
                if(_leftWheel == null || _rightWheel == null)
                    ConstructWheels();

            }
            if(DIY_Type == RobotType.DIY_OMNI)
            {
                // Each unnamed box gets the entity name plus its index, for example "Robot:0",
                // "Robot:1".
                if (_chassisShapes != null)
                {
                    int counter = 0;
                    foreach (BoxShape boxShape in _chassisShapes)
                    {
                        this.State.PhysicsPrimitives.Add(boxShape);
                        if (boxShape.State.Name == null)
                            boxShape.State.Name = this.State.Name + ":" + counter;
                        counter++;
                    }
                }
                // Takes the first box's local pose as the center of mass.
                this.State.MassDensity.CenterOfMass = _chassisShapes[0].BoxState.LocalPose;

                // Creates the physics entity only after every box has been added.
                base.CreateAndInsertPhysicsEntity(physicsEngine);

                this.PhysicsEntity.SolverIterationCount = 64;

                // The check covers only the left and right wheels; when both exist, the front and
                // back wheels are not rebuilt.
                if (_leftWheel == null || _rightWheel == null)
                    ConstructWheels();
            }
        }

        /// <summary>
        /// Builds the caster and the wheels whatever the layout; the caster is built even for the
        /// omni layout, where it is never added as a primitive.
        /// </summary>
        protected void ConstructStateMembers()
        {
            ConstructCasterWheelShape();
            ConstructWheels();
        }

        /// <summary>
        /// Builds wheel entities for the current layout from the DIY_ position, mass and radius
        /// fields; the wheels are not initialized here.
        /// </summary>
        private void ConstructWheels()
        {
            if (DIY_Type == RobotType.DIY_WHEELED)
            {
                // left physical description
                WheelShapeProperties wheelProperties = new WheelShapeProperties(
                    "front left wheel",
                    DIY_WHEEL_MASS,
                    DIY_WHEEL_RADIUS);
                wheelProperties.Flags |= WheelShapeBehavior.PEAK_TORQUE; // our gearbox is modeled with an ideal torque motor
                // The left inner radius is 0.8 of the radius, while the right wheel uses 0.7.
                wheelProperties.InnerRadius = 0.8f * wheelProperties.Radius;
                wheelProperties.LocalPose = new Pose(DIY_LEFT_WHEEL_POSITION);
                _leftWheel = new WheelEntity(wheelProperties);
                _leftWheel.State.Name = State.Name + ":Left wheel";
                _leftWheel.State.Assets.Mesh = "Rescue\\Robot\\WheelR.bos";
                _leftWheel.Parent = this;
                // Scales the wheel mesh relative to a 0.0255 radius; a radius of 0.051 gives scale
                // 2.
                _leftWheel.MeshScale = new Vector3(wheelProperties.Radius / 0.0255f, wheelProperties.Radius / 0.0255f, wheelProperties.Radius / 0.0255f);
                // For BotNRoll the left mesh is scaled by a further 0.6; the right wheel uses 0.8.
                if (bBotNRoll)
                    _leftWheel.MeshScale = new Vector3(0.6f * wheelProperties.Radius / 0.0255f, 0.6f * wheelProperties.Radius / 0.0255f, 0.6f * wheelProperties.Radius / 0.0255f);
                // Shifts the mesh by the radius minus 0.030 on Y; a radius of 0.03 gives no shift.
                _leftWheel.MeshTranslation = new Vector3(0, wheelProperties.Radius - 0.030f, 0);


                // right physical description
                wheelProperties = new WheelShapeProperties(
                    "front right wheel",
                    DIY_WHEEL_MASS,
                    DIY_WHEEL_RADIUS);
                wheelProperties.Flags |= WheelShapeBehavior.PEAK_TORQUE; // our gearbox is modeled with an ideal torque motor
                wheelProperties.InnerRadius = 0.7f * wheelProperties.Radius;
                wheelProperties.LocalPose = new Pose(DIY_RIGHT_WHEEL_POSITION);
                _rightWheel = new WheelEntity(wheelProperties);
                _rightWheel.State.Name = State.Name + ":Right wheel";
                _rightWheel.State.Assets.Mesh = "Rescue\\Robot\\WheelR.bos";
                // Turns the right mesh 180 degrees around Y so it faces the other way from the
                // left wheel.
                _rightWheel.MeshRotation = new Vector3(0, 180, 0);
                _rightWheel.Parent = this;
                _rightWheel.MeshScale = new Vector3(wheelProperties.Radius / 0.0255f, wheelProperties.Radius / 0.0255f, wheelProperties.Radius / 0.0255f);
                if (bBotNRoll)
                    _rightWheel.MeshScale = new Vector3(0.8f * wheelProperties.Radius / 0.0255f, 0.8f * wheelProperties.Radius / 0.0255f, 0.8f * wheelProperties.Radius / 0.0255f);
                _rightWheel.MeshTranslation = new Vector3(0, wheelProperties.Radius - 0.030f, 0);
            }
            else
                if (DIY_Type == RobotType.DIY_OMNI)
                {
                    // One pair of tire force curves is shared by all four omni wheels;
                    // longitudinal stiffness is 1000000 and lateral stiffness is 100000.
                    TireForceFunctionDescription tireLongitudinalForce = new TireForceFunctionDescription();
                    tireLongitudinalForce.ExtremumSlip = 1.0f;
                    tireLongitudinalForce.ExtremumValue = 0.02f;
                    tireLongitudinalForce.AsymptoteSlip = 2.0f;
                    tireLongitudinalForce.AsymptoteValue = 0.01f;
                    tireLongitudinalForce.StiffnessFactor = 1000000;

                    TireForceFunctionDescription tireLateralForce = new TireForceFunctionDescription();
                    tireLateralForce.ExtremumSlip = 1.0f;
                    tireLateralForce.ExtremumValue = 0.02f;
                    tireLateralForce.AsymptoteSlip = 2.0f;
                    tireLateralForce.AsymptoteValue = 0.01f;
                    tireLateralForce.StiffnessFactor = 100000;


                    // left physical description
                    WheelShapeProperties wheelProperties = new WheelShapeProperties(
                        "front left wheel",
                        DIY_WHEEL_MASS,
                        DIY_WHEEL_RADIUS);
                    wheelProperties.Flags |= WheelShapeBehavior.PEAK_TORQUE; // our gearbox is modeled with an ideal torque motor
                    wheelProperties.InnerRadius = 0.7f * wheelProperties.Radius;
                    wheelProperties.TireLateralForceFunction = tireLateralForce;
                    wheelProperties.TireLongitudalForceFunction = tireLongitudinalForce;
                    wheelProperties.LocalPose = new Pose(DIY_LEFT_WHEEL_POSITION);
                    _leftWheel = new WheelEntity(wheelProperties);
                    _leftWheel.State.Name = State.Name + ":Left wheel";
                    _leftWheel.State.Assets.Mesh = _wheelMesh;
                    _leftWheel.Parent = this;

                    // File.Exists resolves a relative path against the current directory; when the
                    // file is not found, the right, front and back meshes keep their default
                    // rotation.
                    bool wheelMeshExists = File.Exists(_wheelMesh);

                    


                    // right physical description
                    wheelProperties = new WheelShapeProperties(
                            "front right wheel",
                            DIY_WHEEL_MASS,
                            DIY_WHEEL_RADIUS);
                    wheelProperties.Flags |= WheelShapeBehavior.PEAK_TORQUE; // our gearbox is modeled with an ideal torque motor
                    wheelProperties.InnerRadius = 0.7f * wheelProperties.Radius;
                    wheelProperties.TireLateralForceFunction = tireLateralForce;
                    wheelProperties.TireLongitudalForceFunction = tireLongitudinalForce;
                    wheelProperties.LocalPose = new Pose(DIY_RIGHT_WHEEL_POSITION);
                    _rightWheel = new WheelEntity(wheelProperties);
                    _rightWheel.State.Name = State.Name + ":Right wheel";
                    _rightWheel.State.Assets.Mesh = _wheelMesh;
                    if (wheelMeshExists)
                        _rightWheel.MeshRotation = new Vector3(0, 180, 0);
                    _rightWheel.Parent = this;

                    // About 90 degrees around Y, put into the front and back wheel poses so they
                    // sit across the left and right wheels.
                    Quaternion rot = Quaternion.FromAxisAngle(0f, 1f, 0f, 1.57f);


                    // front physical description
                    wheelProperties = new WheelShapeProperties(
                     "front",
                     DIY_WHEEL_MASS,
                     DIY_WHEEL_RADIUS);
                    wheelProperties.Flags |= WheelShapeBehavior.PEAK_TORQUE; // our gearbox is modeled with an ideal torque motor
                    wheelProperties.InnerRadius = 0.7f * wheelProperties.Radius;
                    wheelProperties.TireLateralForceFunction = tireLateralForce;
                    wheelProperties.TireLongitudalForceFunction = tireLongitudinalForce;
                    wheelProperties.LocalPose = new Pose(DIY_FRONT_WHEEL_POSITION, rot);
                    _frontWheel = new WheelEntity(wheelProperties);
                    _frontWheel.State.Name = State.Name + ":Front wheel";
                    _frontWheel.State.Assets.Mesh = _wheelMesh;
                    _frontWheel.Parent = this;
                    // set mesh transformation in model
                    if (wheelMeshExists)
                        _frontWheel.MeshRotation = new Vector3(0f, 90, 0);

                
                    // back physical description
                    wheelProperties = new WheelShapeProperties(
                        "back wheel",
                        DIY_WHEEL_MASS,
                        DIY_WHEEL_RADIUS);
                    wheelProperties.Flags |= WheelShapeBehavior.PEAK_TORQUE; // our gearbox is modeled with an ideal torque motor
                    wheelProperties.InnerRadius = 0.7f * wheelProperties.Radius;
                    wheelProperties.TireLateralForceFunction = tireLateralForce;
                    wheelProperties.TireLongitudalForceFunction = tireLongitudinalForce;
                    wheelProperties.LocalPose = new Pose(DIY_BACK_WHEEL_POSITION, rot);
                    _backWheel = new WheelEntity(wheelProperties);
                    _backWheel.State.Name = State.Name + ":Back wheel";
                    _backWheel.State.Assets.Mesh = _wheelMesh;
                    _backWheel.Parent = this;
                    if (wheelMeshExists)
                        _backWheel.MeshRotation = new Vector3(0f, 270, 0);
                }

        }

        /// <summary>
        /// Construct Caster Wheel
        /// </summary>
        private void ConstructCasterWheelShape()
        {
            // Light sphere (mass 0.001) at the caster position, assigned through the property so
            // the serialized shape is replaced.
            CasterWheelShape = new SphereShape(new SphereShapeProperties(
                "rear wheel", 0.001f,
                    new Pose(DIY_CASTER_WHEEL_POSITION),
                    DIY_CASTER_WHEEL_RADIUS));
            this.CasterWheelShape.State.Name = "Caster wheel";
            this.CasterWheelShape.State.Material = new MaterialProperties("small friction with anisotropy", 0.5f, 0.5f, 1.0f);
            this.CasterWheelShape.State.Material.Advanced = new MaterialAdvancedProperties();
            // Anisotropic friction, with dynamic 0.3 and static 0.4 along local Z as set below,
            // gives the caster a different friction along that axis than across it.
            this.CasterWheelShape.State.Material.Advanced.AnisotropicDynamicFriction = 0.3f;
            this.CasterWheelShape.State.Material.Advanced.AnisotropicStaticFriction = 0.4f;
            this.CasterWheelShape.State.Material.Advanced.AnisotropyDirection = new Vector3(0, 0, 1);
        }

        /// <summary>
        /// Disposes whichever wheel children exist, then the base entity.
        /// </summary>
        public override void Dispose()
        {
            if (this._leftWheel != null)
                this._leftWheel.Dispose();
            if (this._rightWheel != null)
                this._rightWheel.Dispose();

            if (this._frontWheel != null)
                this._frontWheel.Dispose();
            if (this._backWheel != null)
                this._backWheel.Dispose();

            base.Dispose();
        }
 #endregion construct and init

        #region control

 

        /// <summary>
        /// Update the three-wheel robot
        /// </summary>
        /// <param name="update"></param>
        private void UpdateTribot(FrameUpdate update)
        {
            // HACK: Reading physics is a const call (big efficiency hit) since it also causes attached
            // entities to recursively read physics - however it is clearly needed here...
            this.PhysicsEntity.UpdateState(true);

            // Ramps both drive wheels toward their targets by Acceleration times the frame time.
            SetWheelSpeed(_leftWheel, _leftTargetVelocity, (float)update.ElapsedTime);
            SetWheelSpeed(_rightWheel, _rightTargetVelocity, (float)update.ElapsedTime);

            // A pending stop overrides the ramp and halts both axles at once, for one frame only.
            if (bStopRobot)
            {
                bStopRobot = false;
                _rightWheel.Wheel.AxleSpeed = 0f;
                _leftWheel.Wheel.AxleSpeed = 0f;
            }

            // HACK: If the drive is disabled we cheat and just set it's axle speed to zero
            if (!_isEnabled)
            {
                _leftWheel.Wheel.AxleSpeed = 0;
                _rightWheel.Wheel.AxleSpeed = 0;
            }

            // The wheel children are updated after their axle speeds are final for this frame.
            _leftWheel.Update(update);
            _rightWheel.Update(update);
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="update"></param>
        private void UpdateOmnibot(FrameUpdate update)
        {
            // The ramp step is the same as for the differential robot; a null wheel is skipped
            // inside SetWheelSpeed.
            SetWheelSpeed(_leftWheel, _leftTargetVelocity, (float)update.ElapsedTime);
            SetWheelSpeed(_rightWheel, _rightTargetVelocity, (float)update.ElapsedTime);

            // The front target is applied to the back wheel and the back target to the front
            // wheel.
            SetWheelSpeed(_backWheel, _frontTargetVelocity, (float)update.ElapsedTime);
            SetWheelSpeed(_frontWheel, _backTargetVelocity, (float)update.ElapsedTime);

            // HACK: If the drive is disabled we cheat and just set it's axle speed to zero
            if (!_isEnabled)
            {
                _leftWheel.Wheel.AxleSpeed = 0;
                _rightWheel.Wheel.AxleSpeed = 0;

                _frontWheel.Wheel.AxleSpeed = 0;
                _backWheel.Wheel.AxleSpeed = 0;
            }

            _frontWheel.Update(update);
            _backWheel.Update(update);

            _leftWheel.Update(update);
            _rightWheel.Update(update);
        }

 
        /// <summary>
        /// Position
        /// </summary>
        /// <returns></returns>
        public xna.Vector3 GetPosition()
        {
            // While a pose is queued, returns the requested position instead of the current one.
            if (bSetPose)
                return newPos;
            else
                return this.Position;
        }

        /// <summary>
        /// Update Entity
        /// </summary>
        /// <param name="update"></param>
        public override void Update(FrameUpdate update)
        {

            // Applies a queued pose once, before the drive update and base.Update run this frame.
            if (bSetPose)
            {
                bSetPose = false;
                this.Rotation = newRot;
                this.Position = newPos;
            }
          
            // Only the two known layouts drive their wheels; any other type just runs base.Update.
            if (DIY_Type == RobotType.DIY_WHEELED)
                UpdateTribot(update);
            else
                if (DIY_Type == RobotType.DIY_OMNI)
                {
                    UpdateOmnibot(update);
                }

            base.Update(update);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="renderMode"></param>
        /// <param name="transforms"></param>
        /// <param name="currentCamera"></param>
        public override void Render(VisualEntity.RenderMode renderMode, MatrixTransforms transforms, CameraEntity currentCamera)
        {
            // save old effect and use overlay effect when rendering children
            CachedEffect savedEffect = _leftWheel.Effect;
            // Without a lens effect, the wheels render with their own effects.
            if (currentCamera.LensEffect != null)
            {
                _leftWheel.Effect = currentCamera.LensEffect;
                _rightWheel.Effect = currentCamera.LensEffect;
                if(DIY_Type == RobotType.DIY_OMNI)
                {
                    _frontWheel.Effect = currentCamera.LensEffect;
                    _backWheel.Effect = currentCamera.LensEffect;
                }

            }

            // The left and right wheels are rendered for both layouts.
            _leftWheel.Render(renderMode, transforms, currentCamera);
            _rightWheel.Render(renderMode, transforms, currentCamera);

            // Restores the left wheel's saved effect on both wheels, so the right wheel ends up
            // with the left wheel's effect.
            _leftWheel.Effect = savedEffect;
            _rightWheel.Effect = savedEffect;

            if (DIY_Type == RobotType.DIY_OMNI)
            {
                _frontWheel.Render(renderMode, transforms, currentCamera);
                _backWheel.Render(renderMode, transforms, currentCamera);

                // The front and back wheels also receive the left wheel's saved effect after
                // rendering.
                _frontWheel.Effect = savedEffect;
                _backWheel.Effect = savedEffect;
            }

            // Base rendering (the chassis) happens after the wheel children.
            base.Render(renderMode, transforms, currentCamera);

        }

        #endregion control

        #region access

        [DataMember]
        public float MaxSpeed
        {
            get
            {
                return this._MaxSpeed;
            }
            set
            {
                this._MaxSpeed = value;
            }
        }
        [DataMember]
        public float Acceleration
        {
            get
            {
                return this._Acceleration;
            }
            set
            {
                this._Acceleration = value;
            }
        }

        /// <summary>
        /// Clamps to [-36, 36]: 50 gives 36, -40 gives -36, and NaN fails both tests and is
        /// returned unchanged.
        /// </summary>
        private float ValidateWheelVelocity(float value)
        {
            if (value > MAX_VELOCITY)
                return MAX_VELOCITY;
            else
                if (value < MIN_VELOCITY)
                    return MIN_VELOCITY;
                else
                    return value;
        }

        /// <summary>
        /// Takes the Y Euler component of the pose orientation and converts it with ToRadians.
        /// </summary>
        public float CurrentHeading
        {
            get
            {
                return xna.MathHelper.ToRadians(UIMath.QuaternionToEuler(State.Pose.Orientation).Y);
            }
        }

        public void SetSpeedAvata(float LSpeed, float RSpeed)
        {
            // Converts a linear speed to a wheel target as 1.26 times speed, divided by
            // SpeedScaling and by the left wheel radius; the right target also uses the left
            // radius. Example: speed 0.5, scaling 2, radius 0.05 gives 6.3, which SetWheelSpeed
            // multiplies back by 2 to 12.6. LeftWheel must exist.
            this._leftTargetVelocity = 1.26f  * LSpeed / SpeedScaling / this.LeftWheel.Wheel.State.Radius;
            this._rightTargetVelocity = 1.26f * RSpeed / SpeedScaling / this.LeftWheel.Wheel.State.Radius;
            // Both speeds at zero also queues an immediate axle stop for the differential update.
            if (LSpeed == 0 && RSpeed == 0)
                bStopRobot = true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        public virtual void SetSpeed(int left, int right)
        {

           // Integer speeds are multiplied by 1.4; for example, 10 becomes a target of 14 before
           // SpeedScaling and clamping.
           float f1 =1.4f;
           float f2 = 1.4f;
           
            this._leftTargetVelocity = f1 * left;
            this._rightTargetVelocity = f2 * right;
       
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        protected void SetSpeedInner(int left, int right, float SpeedRatio)
        {
            // Same as SetSpeed with an extra ratio: left 10 at ratio 0.5 gives 7.
            float f1 = 1.4f;
            float f2 = 1.4f;

            this._leftTargetVelocity = left * f1 * SpeedRatio;
            this._rightTargetVelocity = right * f2 * SpeedRatio;

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="wheel1"></param>
        /// <param name="wheel2"></param>
        /// <param name="wheel3"></param>
        /// <param name="wheel4"></param>
        public virtual void SetSpeed(int wheel1, int wheel2, int wheel3, int wheel4)
        {
            // Integer targets are stored as given, in left, right, front, back order.
            this._leftTargetVelocity = wheel1;
            this._rightTargetVelocity = wheel2;

            this._frontTargetVelocity = wheel3;
            this._backTargetVelocity = wheel4;

         
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        public virtual void SetSpeed(float left, float right)
        {
            // Float targets are stored unscaled; the front and back targets are left unchanged.
            this._leftTargetVelocity = left;
            this._rightTargetVelocity = right;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="wheel1"></param>
        /// <param name="wheel2"></param>
        /// <param name="wheel3"></param>
        /// <param name="wheel4"></param>
        public virtual void SetSpeed(float wheel1, float wheel2, float wheel3, float wheel4)
        {
            // Stored as given, in left, right, front, back order.
            this._leftTargetVelocity = wheel1;
            this._rightTargetVelocity = wheel2;

            this._frontTargetVelocity = wheel3;
            this._backTargetVelocity = wheel4;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="Vel_X"></param>
        /// <param name="Vel_Y"></param>
        /// <param name="Angle_Speed"></param>
        public void SetVelocity_Omni(float Vel_X, float Vel_Y, float Angle_Speed)
        {
            // Each wheel gets cos(a)*Vel_X + sin(a)*Vel_Y + Angle_Speed, with a at 45, 135, 225
            // and 315 degrees in radians. Example: Vel_X 1 and the rest 0 gives about 0.707,
            // -0.707, -0.707 and 0.707.
            float wheel1 = (float)(System.Math.Cos(0.78539815) * Vel_X + System.Math.Sin(0.78539815) * Vel_Y + Angle_Speed);
            float wheel2 = (float)(System.Math.Cos(2.35619445) * Vel_X + System.Math.Sin(2.35619445) * Vel_Y + Angle_Speed);
            float wheel3 = (float)(System.Math.Cos(3.92699075) * Vel_X + System.Math.Sin(3.92699075) * Vel_Y + Angle_Speed);
            float wheel4 = (float)(System.Math.Cos(5.49778705) * Vel_X + System.Math.Sin(5.49778705) * Vel_Y + Angle_Speed);

            // Mapping with signs: left = wheel1, right = -wheel3, front = -wheel4, back = wheel2;
            // with the example above, left and right get 0.707 and front and back get -0.707.
            _leftTargetVelocity = wheel1;
            _rightTargetVelocity = -wheel3;

            _frontTargetVelocity = -wheel4;
            _backTargetVelocity = wheel2;

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="wheel"></param>
        /// <param name="speed"></param>
        /// <param name="time_interval"></param>
        private void SetWheelSpeed(WheelEntity wheel, float speed, float time_interval)
        {
            // The differential layout has no front or back wheel, so those calls return here.
            if (wheel == null)
                return;

            // Scales first, then clamps to the velocity range.
            float targetSpeed = speed * SpeedScaling;
            float axleSpeed = wheel.Wheel.AxleSpeed;

            targetSpeed = ValidateWheelVelocity(targetSpeed);

            // Steps by Acceleration*time_interval toward the target and stops exactly on it.
            // Example: axle 0, target 10, step 3 gives 3, 6, 9, then 10. An equal target takes
            // this branch and stays put.
            if (targetSpeed - axleSpeed >= 0)
            {
                axleSpeed = axleSpeed + Acceleration * time_interval;
                if (axleSpeed > targetSpeed)
                    axleSpeed = targetSpeed;

                wheel.Wheel.AxleSpeed = axleSpeed;
            }
            else
            {
                // Decelerating mirrors the case above: step down, then raise to the target if the
                // step overshot.
                axleSpeed = axleSpeed - Acceleration * time_interval;
                if (axleSpeed < targetSpeed)
                    axleSpeed = targetSpeed;

                wheel.Wheel.AxleSpeed = axleSpeed;
            }

        }

        #endregion //access

        

    }
}
