using System.IO;
using Microsoft.Robotics.Simulation.Engine;
using CS.Base.Doc;
using CS.Base.RobotDesign;
using CS.Rescue.Map;
using Xunit;

// The stand-in engine is one static instance, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CS.Rescue.Lib.Tests
{
    /// <summary>
    /// Builds what the tests share the way the host program does: the example layout and design
    /// files, a field from the layout, a fresh engine.
    /// </summary>
    public static class Scene
    {
        /// <summary>
        /// The example folder of the repository (tests run from bin/).
        /// </summary>
        public static readonly string Example = Path.GetFullPath(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "..", "example"));

        public static FieldLayout Layout()
        {
            return ObjectXMLSerializer<FieldLayout>.Load(Path.Combine(Example, "layout.xml"));
        }

        public static RE_Interface Design()
        {
            return ObjectXMLSerializer<RE_Interface>.Load(Path.Combine(Example, "robot.xml"));
        }

        /// <summary>
        /// A field designer loaded with the example layout, on a fresh engine.
        /// </summary>
        public static FieldDesigner Field()
        {
            SimulationEngine.GlobalInstancePort.Clear();
            FieldDesigner fd = new FieldDesigner();
            FieldLayout layout = Layout();
            fd.LoadField2016(ref layout, false);
            return fd;
        }
    }
}
