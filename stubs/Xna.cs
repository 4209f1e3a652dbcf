// Stand-in for Microsoft XNA Framework 4 (math, Graphics.Texture2D and Input.Keyboard), as Microsoft
// Robotics Developer Studio's renderer uses it. Plain replacement so the library runs here: the math is
// XNA's (right-handed, row vectors: v' = v * M), a texture only keeps its pixels, and the keyboard is
// read from the X display through libX11.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// A 2D vector.
    /// </summary>
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// A 3D vector with XNA's operations.
    /// </summary>
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public static readonly Vector3 Zero = new Vector3(0, 0, 0);
        public static readonly Vector3 UnitY = new Vector3(0, 1, 0);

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

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Vector3 operator *(Vector3 v, float s)
        {
            return new Vector3(v.X * s, v.Y * s, v.Z * s);
        }

        public static Vector3 operator *(float s, Vector3 v)
        {
            return new Vector3(v.X * s, v.Y * s, v.Z * s);
        }

        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        public float LengthSquared()
        {
            return X * X + Y * Y + Z * Z;
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>
        /// The point v (w = 1) times the matrix, as a row vector.
        /// </summary>
        public static Vector3 Transform(Vector3 v, Matrix m)
        {
            return new Vector3(
                v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);
        }

        /// <summary>
        /// v rotated by the quaternion (q v q*).
        /// </summary>
        public static Vector3 Transform(Vector3 v, Quaternion q)
        {
            Vector3 u = new Vector3(q.X, q.Y, q.Z);
            Vector3 t = 2 * Cross(u, v);
            return v + q.W * t + Cross(u, t);
        }
    }

    /// <summary>
    /// A 4-component vector.
    /// </summary>
    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(Vector3 v, float w)
        {
            X = v.X;
            Y = v.Y;
            Z = v.Z;
            W = w;
        }

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }

    /// <summary>
    /// A rotation quaternion with XNA's operations.
    /// </summary>
    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public static readonly Quaternion Identity = new Quaternion(0, 0, 0, 1);

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        /// <summary>
        /// The rotation by angle (radians) about axis; like XNA, the axis is taken as given (unit length).
        /// </summary>
        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            float s = (float)Math.Sin(angle / 2);
            return new Quaternion(axis.X * s, axis.Y * s, axis.Z * s, (float)Math.Cos(angle / 2));
        }

        /// <summary>
        /// Hamilton product (XNA's Quaternion.Multiply): rotating by a * b rotates by b first, then by a.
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
    /// A 4x4 matrix for row vectors (translation in M41..M43), as in XNA.
    /// </summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static readonly Matrix Identity = new Matrix { M11 = 1, M22 = 1, M33 = 1, M44 = 1 };

        public static Matrix CreateFromQuaternion(Quaternion q)
        {
            float xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z;
            float xy = q.X * q.Y, xz = q.X * q.Z, yz = q.Y * q.Z;
            float xw = q.X * q.W, yw = q.Y * q.W, zw = q.Z * q.W;
            Matrix m = Identity;
            m.M11 = 1 - 2 * (yy + zz);
            m.M12 = 2 * (xy + zw);
            m.M13 = 2 * (xz - yw);
            m.M21 = 2 * (xy - zw);
            m.M22 = 1 - 2 * (xx + zz);
            m.M23 = 2 * (yz + xw);
            m.M31 = 2 * (xz + yw);
            m.M32 = 2 * (yz - xw);
            m.M33 = 1 - 2 * (xx + yy);
            return m;
        }

        public static Matrix CreateTranslation(Vector3 position)
        {
            Matrix m = Identity;
            m.M41 = position.X;
            m.M42 = position.Y;
            m.M43 = position.Z;
            return m;
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            float[] x = a.ToArray(), y = b.ToArray(), r = new float[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
            return FromArray(r);
        }

        /// <summary>
        /// The inverse, by Gauss-Jordan elimination with partial pivoting.
        /// </summary>
        public static Matrix Invert(Matrix m)
        {
            float[] a = m.ToArray();
            float[] inv = Identity.ToArray();
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++)
                    if (Math.Abs(a[r * 4 + c]) > Math.Abs(a[p * 4 + c]))
                        p = r;
                for (int k = 0; k < 4; k++)
                {
                    float t = a[c * 4 + k]; a[c * 4 + k] = a[p * 4 + k]; a[p * 4 + k] = t;
                    t = inv[c * 4 + k]; inv[c * 4 + k] = inv[p * 4 + k]; inv[p * 4 + k] = t;
                }
                float d = a[c * 4 + c];
                for (int k = 0; k < 4; k++)
                {
                    a[c * 4 + k] /= d;
                    inv[c * 4 + k] /= d;
                }
                for (int r = 0; r < 4; r++)
                {
                    if (r == c)
                        continue;
                    float f = a[r * 4 + c];
                    for (int k = 0; k < 4; k++)
                    {
                        a[r * 4 + k] -= f * a[c * 4 + k];
                        inv[r * 4 + k] -= f * inv[c * 4 + k];
                    }
                }
            }
            return FromArray(inv);
        }

        private float[] ToArray()
        {
            return new float[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
        }

        private static Matrix FromArray(float[] v)
        {
            return new Matrix
            {
                M11 = v[0], M12 = v[1], M13 = v[2], M14 = v[3],
                M21 = v[4], M22 = v[5], M23 = v[6], M24 = v[7],
                M31 = v[8], M32 = v[9], M33 = v[10], M34 = v[11],
                M41 = v[12], M42 = v[13], M43 = v[14], M44 = v[15]
            };
        }
    }

    /// <summary>
    /// Angle helper.
    /// </summary>
    public static class MathHelper
    {
        public static float ToRadians(float degrees)
        {
            return degrees * (float)(Math.PI / 180);
        }
    }
}

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// The graphics device; nothing is drawn here, so it carries nothing.
    /// </summary>
    public class GraphicsDevice
    {
    }

    public enum SurfaceFormat
    {
        Color
    }

    /// <summary>
    /// A texture that only keeps the pixels it was given.
    /// </summary>
    public class Texture2D
    {
        private Array _data;

        public int Width { get; private set; }
        public int Height { get; private set; }

        public Texture2D(GraphicsDevice device, int width, int height)
        {
            Width = width;
            Height = height;
        }

        public Texture2D(GraphicsDevice device, int width, int height, bool mipMap, SurfaceFormat format)
            : this(device, width, height)
        {
        }

        /// <summary>
        /// Keeps a copy of the pixels; like XNA, the array must hold exactly Width*Height of them.
        /// </summary>
        public void SetData<T>(T[] data)
        {
            if (data.Length != Width * Height)
                throw new ArgumentException("The size of the data passed in is too large or too small for this resource.");
            _data = (T[])data.Clone();
        }

        /// <summary>
        /// Copies the kept pixels into data (nothing when none were set).
        /// </summary>
        public void GetData<T>(T[] data)
        {
            if (_data != null)
                Array.Copy(_data, data, Math.Min(_data.Length, data.Length));
        }

        /// <summary>
        /// Lets go of the kept pixels.
        /// </summary>
        public void Dispose()
        {
            _data = null;
        }
    }
}

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// The keys the library asks about (XNA's values).
    /// </summary>
    public enum Keys
    {
        Home = 36,
        H = 72
    }

    /// <summary>
    /// The keys held when the state was read.
    /// </summary>
    public struct KeyboardState
    {
        private readonly Keys[] _held;

        internal KeyboardState(Keys[] held)
        {
            _held = held;
        }

        public bool IsKeyDown(Keys key)
        {
            return _held != null && Array.IndexOf(_held, key) >= 0;
        }
    }

    /// <summary>
    /// Reads the keys held on the X display ($DISPLAY) through libX11; none when there is no display.
    /// </summary>
    public static class Keyboard
    {
        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11.so.6")]
        private static extern int XQueryKeymap(IntPtr display, byte[] keys);

        [DllImport("libX11.so.6")]
        private static extern byte XKeysymToKeycode(IntPtr display, UIntPtr keysym);

        private static bool _opened;
        private static IntPtr _display;

        public static KeyboardState GetState()
        {
            if (!_opened)
            {
                _opened = true;
                _display = XOpenDisplay(IntPtr.Zero);
            }
            if (_display == IntPtr.Zero)
                return new KeyboardState();
            byte[] map = new byte[32];
            XQueryKeymap(_display, map);
            List<Keys> held = new List<Keys>();
            foreach (Keys key in Enum.GetValues(typeof(Keys)))
            {
                int code = XKeysymToKeycode(_display, new UIntPtr(KeySym(key)));
                if (code != 0 && (map[code / 8] & (1 << (code % 8))) != 0)
                    held.Add(key);
            }
            return new KeyboardState(held.ToArray());
        }

        /// <summary>
        /// The X keysym of each key (XK_h, XK_Home).
        /// </summary>
        private static uint KeySym(Keys key)
        {
            switch (key)
            {
                case Keys.H:
                    return 0x68;
                case Keys.Home:
                    return 0xff50;
            }
            return 0;
        }
    }
}
