using System.Collections.Generic;
using Microsoft.Robotics.PhysicalModel;

namespace CS.Base.RobotDesign
{
    /// <summary>
    /// A rigid body of the robot (the chassis): its mass, its physics shapes, and an optional mesh
    /// with the transform that fits the mesh to the shapes.
    /// </summary>
    public class LinkerDesign
    {
        /// <summary>
        /// Kilograms.
        /// </summary>
        public float Mass;
        /// <summary>
        /// Null or empty for no mesh.
        /// </summary>
        public string MeshFilename;
        /// <summary>
        /// Degrees about X, Y and Z.
        /// </summary>
        public Vector3 MeshRotation;
        public Vector3 MeshTranslation;
        public Vector3 MeshScale = new Vector3(1, 1, 1);
        public List<BoxParameter> BoxShapes = new List<BoxParameter>();
        public List<SphereParameter> SphereShapes = new List<SphereParameter>();
    }

    /// <summary>
    /// A box shape of a linker, in the robot's frame: rotation in degrees about X, Y and Z, mass in
    /// kilograms, centre and full size in metres, colour as r, g, b, a.
    /// </summary>
    public class BoxParameter
    {
        public Vector3 rotation;
        public float mass;
        public Vector3 position;
        public Vector3 dimemsion;
        public Vector4 diffusecolor;
    }

    /// <summary>
    /// A sphere shape of a linker; as BoxParameter, with a radius in metres instead of a size.
    /// </summary>
    public class SphereParameter
    {
        public Vector3 rotation;
        public float mass;
        public Vector3 position;
        public float radius;
        public Vector4 diffusecolor;
    }
}
