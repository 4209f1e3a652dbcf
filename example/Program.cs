using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CS.Base.Doc;
using CS.Base.RobotDesign;
using CS.Rescue.Lib;
using CS.Rescue.Map;
using Microsoft.Robotics.Simulation.Engine;
using P = Microsoft.Robotics.PhysicalModel;
using X = Microsoft.Xna.Framework;

namespace Example
{
    /// <summary>
    /// The host's part of a match, as the simulator's game service does it: builds the field from a
    /// layout, puts a blue and a red robot from a design on it with a team AI, inserts the rest of
    /// the match into the engine and steps it at 60 frames a second. No scoring and no referee.
    /// </summary>
    public static class Program
    {
        const int FramesPerSecond = 60;
        /// <summary>
        /// Top of the field's floor box (TreasureHuntField: 0.02 thick, resting on Y 0).
        /// </summary>
        const float FloorTop = 0.02f;

        public static int Main(string[] args)
        {
            int seconds;
            if (args.Length < 4 || args.Length > 5 || !int.TryParse(args[3], out seconds) || seconds < 1)
            {
                Console.WriteLine("usage: Example.exe <layout.xml> <robot.xml> <ai library> <seconds> [music file]");
                return 1;
            }
            string layoutFile = args[0], designFile = args[1], aiFile = Path.GetFullPath(args[2]);
            SimulationEnginePort engine = SimulationEngine.GlobalInstancePort;

            // The field: zones from the layout, its mesh written to the temp folder, its boxes in the engine.
            FieldLayout layout = ObjectXMLSerializer<FieldLayout>.Load(layoutFile);
            FieldDesigner designer = new FieldDesigner();
            designer.LoadField2016(ref layout, false);
            FieldInfo fi = designer.field_info;
            string meshFolder = CSF.Get(CSFolder.Temp);
            designer.GenFieldObjFileVirtual(meshFolder, designer.ID, true);
            Console.WriteLine("field {0} x {1} m, {2} boxes, {3} gems; mesh written to {4}",
                fi.Dimension.X, fi.Dimension.Y, fi.all_Boxs.Count, fi.all_gem.Count, meshFolder + "SField" + designer.ID + ".Obj");
            engine.Insert(new TreasureHuntField(TreasureHuntField.FieldType.Wall, fi, designer.Position));

            // The robots at the start points (x, 0, z, heading in degrees), on the floor, facing as the point says.
            DIY_WheelWithArm_RobotEntity blue = MakeRobot(designFile, fi.StartPoint_BlueA, 0, "BlueRobot", aiFile, fi);
            DIY_WheelWithArm_RobotEntity red = MakeRobot(designFile, fi.StartPoint_RedA, 1, "RedRobot", aiFile, fi);
            blue.SetOpponentRob(red);
            red.SetOpponentRob(blue);
            blue.SetUpdateInfo_ForOppoRob(true);
            red.SetUpdateInfo_ForOppoRob(true);
            foreach (DIY_WheelWithArm_RobotEntity rob in new[] { blue, red })
            {
                engine.Insert(rob);
                rob.Start();
                rob.Play();
            }

            // The rest of the match.
            TM_Scoreboard board = new TM_Scoreboard(new P.Vector3(0, 1.2f, 1.6f), "Scoreboard.obj", null);
            board.FieldType = 1;
            board.BlueTeamName = blue.GetTeamName();
            board.RedTeamName = red.GetTeamName();
            engine.Insert(board);

            IAgent agent = new IAgent("Agent.obj", designer, new List<VisualEntity> { blue, red });
            engine.Insert(agent);

            foreach (GemInfo gem in fi.all_gem)
                engine.Insert(new RE_GEM(new P.Vector3(gem.x, FloorTop, gem.z), gem.type, "Gem_" + gem.type + ".obj"));

            RE_TriAngleMeshEntity timed = new RE_TriAngleMeshEntity(new P.Vector3(0, FloorTop, 0), "SuperObject.obj", null);
            timed.SetRobots(red, blue);
            timed.SetShowTime(3, 4);
            engine.Insert(timed);

            RE_Speaker speaker = new RE_Speaker();
            engine.Insert(speaker);
            speaker.Start();
            speaker.Play();
            speaker.Speak(0, board.BlueTeamName + " against " + board.RedTeamName);

            RE_MusicPlayer music = args.Length == 5 ? new RE_MusicPlayer(args[4]) : new RE_MusicPlayer();
            engine.Insert(music);
            if (args.Length == 5)
            {
                if (music.Start())
                    music.Play();
                else
                    Console.WriteLine("music file {0} not found; no music", args[4]);
            }

            ViewUpdateEntity view = new ViewUpdateEntity();
            engine.Insert(view);
            view.UpdateCameraView();

            // The match: one engine frame at a time, each robot's AI every second frame.
            DateTime wallStart = DateTime.Now;
            int frames = seconds * FramesPerSecond;
            for (int frame = 1; frame <= frames; frame++)
            {
                engine.Step(1.0 / FramesPerSecond);
                double time = (double)frame / FramesPerSecond;
                agent.Move();
                if (frame % 2 == 0)
                {
                    blue.ExeAI((int)time, 0, blue.MyActionID);
                    red.ExeAI((int)time, 0, red.MyActionID);
                }
                if (frame % FramesPerSecond == 0)
                {
                    board.GameTime = TimeSpan.FromSeconds(seconds - (int)time).ToString(@"mm\:ss");
                    Print("blue", blue, time);
                    Print("red ", red, time);
                    Console.WriteLine("  agent at ({0:0.000}, {1:0.000})", agent.Position.X, agent.Position.Z);
                }
            }
            Console.WriteLine("{0} frames in {1:0.0} s of wall-clock time", frames, (DateTime.Now - wallStart).TotalSeconds);

            Console.WriteLine("scoreboard: blue \"{0}\" {1}{2}, red \"{3}\" {4}{5}, time {6}",
                board.BlueTeamName, board.BlueScore, board.BlueA_LoadString,
                board.RedTeamName, board.RedScore, board.RedA_LoadString, board.GameTime);
            if (!string.IsNullOrEmpty(board.InitError))
                Console.WriteLine("scoreboard error: {0}", board.InitError);
            blue.Stop();
            red.Stop();
            blue.UnLoadAI();
            red.UnLoadAI();
            return 0;
        }

        /// <summary>
        /// A robot from the design file (loaded anew: the constructor writes into the design) at a
        /// start point, with its team, a distinct name (the AI copy is named after it) and the AI file.
        /// </summary>
        static DIY_WheelWithArm_RobotEntity MakeRobot(string designFile, X.Vector4 start, int team, string name, string aiFile, FieldInfo fi)
        {
            RE_Interface design = ObjectXMLSerializer<RE_Interface>.Load(designFile);
            DIY_WheelWithArm_RobotEntity rob = new DIY_WheelWithArm_RobotEntity(new P.Vector3(start.X, FloorTop, start.Z), design);
            rob.Rotation = new X.Vector3(0, start.W, 0);
            rob.Team = team;
            rob.State.Name = name;
            rob.AI_File = aiFile;
            // Field positions count from the field's corner at (+X, -Z), 100 per metre.
            rob.SetFieldOffset(new X.Vector3(fi.Dimension.X / 2, 0, -fi.Dimension.Y / 2));
            return rob;
        }

        /// <summary>
        /// One line of readings for a robot.
        /// </summary>
        static void Print(string label, DIY_WheelWithArm_RobotEntity rob, double time)
        {
            int usF, usB, usL, usR, csL, csR, compass;
            float rpmL, rpmR;
            rob.GetSensorValue(out usF, out usB, out usL, out usR, out csL, out csR, out compass, out rpmL, out rpmR);
            int[] data;
            rob.GetData(out data);
            LED_Light led = rob.Children.OfType<LED_Light>().First(l => l.State.Name.StartsWith(COMPONENT_ENUM.LED_LIGHT + "--"));
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "t={0,4:0.0} {1} US F/B/L/R {2}/{3}/{4}/{5} CS L/R {6}/{7} compass {8} axle L/R {9:0.00}/{10:0.00} LED {11} state {12}",
                time, label, usF, usB, usL, usR, csL, csR, compass,
                rob.LeftWheel.Wheel.AxleSpeed, rob.RightWheel.Wheel.AxleSpeed, led.color, rob.RobSearchState));
            // The AI's sensor array, in the design's order (see example/ai.c).
            Console.WriteLine("       data [" + string.Join(" ", data) + "]");
            Console.WriteLine("       AI: " + rob.GetDebugInfo());
        }
    }
}
