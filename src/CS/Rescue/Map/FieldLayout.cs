using System.Collections.Generic;

namespace CS.Rescue.Map
{
    /// <summary>
    /// The kind of field: Opaque is the 2.4 x 1.8 m field, Transparent the 3.6 x 2.7 m one.
    /// </summary>
    public enum FieldType
    {
        Opaque,
        Transparent,
    }

    /// <summary>
    /// What a map object is. FieldDesigner.LoadField2016 builds each kind; None is nothing.
    /// </summary>
    public enum FieldObjectType
    {
        None = 0,
        // boxes on the field
        WALL,
        STONE_LONG_CHESSBOARD,
        BALL_100,
        TRAP,
        SWAMP_LAND,
        ROAD,
        ROAD_SPECIAL_BLUE,
        // gems
        GEM_BLACK,
        GEM_BLUE,
        GEM_RED,
        // points
        RESET_POINT,
        BLUE_ROBOT,
        RED_ROBOT,
        BLUE_TELEPORT1,
        BLUE_TELEPORT2,
        BLUE_TELEPORT3,
        RED_TELEPORT1,
        RED_TELEPORT2,
        RED_TELEPORT3,
    }

    /// <summary>
    /// One object of a map, seen from above, in metres from the field centre: CX along the field's
    /// width (X), CY along its depth (the world Z axis); width along X and height along Z. Points
    /// (gems, robots, reset points, teleports) use only CX and CY, robots and points also
    /// Direction, the heading in quarter turns (1 = 90 degrees).
    /// </summary>
    public class FieldObject
    {
        public float CX;
        public float CY;
        public float width;
        public float height;
        public FieldObjectType ObjType;
        public int Direction;
    }

    /// <summary>
    /// A competition map: the field kind and its objects. It is read from an XML file with
    /// ObjectXMLSerializer&lt;FieldLayout&gt;.Load and built by FieldDesigner.LoadField2016.
    /// </summary>
    public class FieldLayout
    {
        public FieldType FieldType;
        public List<FieldObject> FieldObjects = new List<FieldObject>();
    }
}
