using System;
using System.IO;
using Microsoft.Robotics.Simulation.Engine;
using Xunit;

namespace CS.Rescue.Lib.Tests
{
    public class ExampleTests
    {
        /// <summary>
        /// The start: the example match on the example files runs, and each robot does what its
        /// AI makes of where it stands (blue faces a wall and turns, red stands on the object box
        /// and stops with LED 1 until the pick-up is found).
        /// </summary>
        [Fact]
        public void Start_ExampleMatchRunsTheAIs()
        {
            SimulationEngine.GlobalInstancePort.Clear();
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            int result;
            try
            {
                result = Example.Program.Main(new[] { Path.Combine(Scene.Example, "layout.xml"), Path.Combine(Scene.Example, "robot.xml"), "libai.so", "2" });
            }
            finally
            {
                Console.SetOut(console);
            }
            string text = output.ToString();
            Assert.Equal(0, result);
            Assert.Contains("t= 2.0 blue US F/B/L/R 17/67/123/123 CS L/R 153/153 compass 270 axle L/R -6.72/6.72 LED 0 state Search", text);
            Assert.Contains("CS L/R 255/255 compass 0 axle L/R 0.00/0.00 LED 1 state FindObject" + Environment.NewLine, text);
            Assert.Contains("scoreboard: blue \"Team AI\"", text);
        }
    }
}
