// Stand-in for Microsoft.Robotics.PhysicalModel (Microsoft Robotics Developer Studio). Plain replacement
// so the library runs here: the vector, quaternion and pose structs the entities keep their state in,
// with public fields so XmlSerializer can write them.
using System;

namespace Microsoft.Robotics.PhysicalModel
{
    /// <summary>
    /// A 3D vector of the physics model.
    /// </summary>
    [Serializable]
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }
    }

    /// <summary>
    /// A 4-component vector, used for colours (r, g, b, a).
    /// </summary>
    [Serializable]
    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public static Vector4 operator +(Vector4 a, Vector4 b)
        {
            return new Vector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
        }
    }

    /// <summary>
    /// A rotation quaternion (X, Y, Z vector part, W scalar part).
    /// </summary>
    [Serializable]
    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        /// <summary>
        /// The rotation by angle (radians) about the axis; the axis is normalised first.
        /// </summary>
        public static Quaternion FromAxisAngle(float axisX, float axisY, float axisZ, float angle)
        {
            float len = (float)Math.Sqrt(axisX * axisX + axisY * axisY + axisZ * axisZ);
            if (len == 0)
                return new Quaternion(0, 0, 0, 1);
            float s = (float)Math.Sin(angle / 2) / len;
            return new Quaternion(axisX * s, axisY * s, axisZ * s, (float)Math.Cos(angle / 2));
        }

        /// <summary>
        /// Hamilton product: rotating by a * b rotates by b first, then by a.
        /// </summary>
        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
                a.W * b.Y + a.Y * b.W + a.Z * b.X - a.X * b.Z,
                a.W * b.Z + a.Z * b.W + a.X * b.Y - a.Y * b.X,
                a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);
        }
    }

    /// <summary>
    /// A position and orientation. new Pose() has the zero quaternion, which users treat as identity.
    /// </summary>
    [Serializable]
    public struct Pose
    {
        public Vector3 Position;
        public Quaternion Orientation;

        public Pose(Vector3 position)
        {
            Position = position;
            Orientation = new Quaternion(0, 0, 0, 1);
        }

        public Pose(Vector3 position, Quaternion orientation)
        {
            Position = position;
            Orientation = orientation;
        }
    }
}
