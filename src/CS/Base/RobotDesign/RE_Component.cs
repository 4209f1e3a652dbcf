using Microsoft.Robotics.PhysicalModel;

namespace CS.Base.RobotDesign
{
    /// <summary>
    /// One part of a robot design. Which of Linker, Sensor and Wheel are set depends on the part:
    /// the chassis has a Linker, wheels a Wheel, sensors and LEDs a Sensor; the others are null.
    /// </summary>
    public class RE_Component
    {
        public COMPONENT_ENUM Component;
        /// <summary>
        /// Controller pins of a real robot's part; NONE for simulated parts.
        /// </summary>
        public PIN_ENUM Pin1;
        public PIN_ENUM Pin2;
        /// <summary>
        /// Value range of the part on a real robot.
        /// </summary>
        public int Max;
        public int Min;
        /// <summary>
        /// Display name and picture file of the part.
        /// </summary>
        public string Name1;
        public string PictureFile;
        public LinkerDesign Linker;
        public SensorDesign Sensor;
        public WheelDesign Wheel;
    }

    /// <summary>
    /// Where a sensor or LED sits on the robot: position in metres in the robot's frame and
    /// orientation in degrees about X, Y and Z.
    /// </summary>
    public class SensorDesign
    {
        public Vector3 Position;
        public Vector3 Orientation;
    }

    /// <summary>
    /// A wheel: position in metres in the robot's frame (Y is usually the radius), radius in
    /// metres, mass in kilograms, and an optional mesh file.
    /// </summary>
    public class WheelDesign
    {
        public Vector3 Position;
        public float radius;
        public float Mass;
        public string MeshFilename;
    }
}
