using System.Collections.Generic;
using System.Drawing;
using Microsoft.Xna.Framework;

namespace CS.Rescue.Lib
{
    /// <summary>
    /// A built field, as FieldDesigner fills it from a map layout and SaveFieldInfo writes it as
    /// XML. Lengths are metres from the field centre, in the world's X (width) and Z (depth).
    /// </summary>
    public class FieldInfo
    {
        public CS.Rescue.Map.FieldType type;
        /// <summary>
        /// X is the field's width, Y its depth (along Z).
        /// </summary>
        public Vector2 Dimension;
        /// <summary>
        /// Every box drawn on the field: walls, obstacles, zones and their borders.
        /// </summary>
        public List<BoxInfo> all_Boxs;
        public List<GemInfo> all_gem;
        /// <summary>
        /// Reset points as (x, height, z, heading in degrees).
        /// </summary>
        public List<Vector4> ResetPt;
        /// <summary>
        /// Start points as (x, 0, z, heading in degrees).
        /// </summary>
        public Vector4 StartPoint_BlueA;
        public Vector4 StartPoint_RedA;
        /// <summary>
        /// Four teleport points per team; slot 0 is the team's start point.
        /// </summary>
        public Vector4[] TeleportBlue;
        public Vector4[] TeleportRed;
        /// <summary>
        /// Picture file laid on the field floor, or null.
        /// </summary>
        public string BackGroundPic;

        public FieldInfo()
        {
            all_Boxs = new List<BoxInfo>();
            all_gem = new List<GemInfo>();
            ResetPt = new List<Vector4>();
            TeleportBlue = new Vector4[4];
            TeleportRed = new Vector4[4];
        }
    }

    /// <summary>
    /// A flat box on the field: centre (cx, cz) and footprint width x height in metres, thickness
    /// (its height above the floor), colour, material and, for zones, the map object type.
    /// </summary>
    public class BoxInfo
    {
        public float cx;
        public float cz;
        public float width;
        public float height;
        public float thickness;
        public float red;
        public float green;
        public float blue;
        public CS.Rescue.Map.FieldObjectType type;
        public FieldMat fm;

        public BoxInfo()
        {
        }

        public BoxInfo(float cx, float cz, float width, float height, float thickness, float red, float green, float blue)
        {
            this.cx = cx;
            this.cz = cz;
            this.width = width;
            this.height = height;
            this.thickness = thickness;
            this.red = red;
            this.green = green;
            this.blue = blue;
        }

        /// <summary>
        /// The footprint: X and Y are its minimum corner (cx - width/2, cz - height/2).
        /// </summary>
        public RectangleF rect
        {
            get { return new RectangleF(cx - width / 2, cz - height / 2, width, height); }
        }
    }

    /// <summary>
    /// A gem on the field at (x, z) metres, with its kind and score.
    /// </summary>
    public class GemInfo
    {
        public float x;
        public float z;
        public GemType type;
        public int score;
    }
}
