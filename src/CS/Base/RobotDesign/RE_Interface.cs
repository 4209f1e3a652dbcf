using System.Collections.Generic;

namespace CS.Base.RobotDesign
{
    /// <summary>
    /// The kind of wheeled robot: two wheels and a caster, or four omni wheels.
    /// </summary>
    public enum RobotType
    {
        DIY_WHEELED,
        DIY_OMNI,
    }

    /// <summary>
    /// A robot design: its type and the parts it is built from. It is written to and read from an
    /// XML file with ObjectXMLSerializer&lt;RE_Interface&gt;.
    /// </summary>
    public class RE_Interface
    {
        public RobotType type;
        /// <summary>
        /// The parts in any order; a part type is looked up by its first occurrence.
        /// </summary>
        public List<RE_Component> Components = new List<RE_Component>();
    }
}
