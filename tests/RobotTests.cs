using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CS.Base.Doc;
using CS.Base.RobotDesign;
using Microsoft.Robotics.Simulation.Engine;
using Microsoft.Robotics.Simulation.Physics;
using Xunit;
using P = Microsoft.Robotics.PhysicalModel;
using X = Microsoft.Xna.Framework;
using Robot = CS.Rescue.Lib.DIY_WheelWithArm_RobotEntity;

namespace CS.Rescue.Lib.Tests
{
    /// <summary>
    /// The robot built from the example design on the example field, run by the example AI
    /// (bin/libai.so) as the example host runs it.
    /// </summary>
    public class RobotTests : IDisposable
    {
        readonly List<Robot> _robots = new List<Robot>();

        // Robot spots (x, z; robots face -Z). A: 38 cm to the inner wall ahead, floor under the
        // colour sensors. B: the left colour sensor over the object box, the right one over floor.
        // Zone: both colour sensors over the special zone.
        static readonly X.Vector3 SpotA = new X.Vector3(0.205f, 0.02f, 1.005f);
        static readonly X.Vector3 SpotB = new X.Vector3(-0.483f, 0.02f, -0.423f);
        static readonly X.Vector3 Zone = new X.Vector3(0, 0.02f, -0.1f);

        /// <summary>
        /// A fresh engine with the example field (and any extra boxes) inserted as the host does.
        /// </summary>
        static FieldInfo Field(params BoxInfo[] extra)
        {
            FieldDesigner fd = Scene.Field();
            fd.field_info.all_Boxs.AddRange(extra);
            SimulationEngine.GlobalInstancePort.Insert(new TreasureHuntField(TreasureHuntField.FieldType.Wall, fd.field_info, fd.Position));
            return fd.field_info;
        }

        /// <summary>
        /// Sets the robot up as the host does (Team 2: Team 1 times the frame rate and may show a
        /// message box), inserts it and steps 10 frames.
        /// </summary>
        Robot Insert(Robot rob, FieldInfo fi, string name = "RobotTests")
        {
            _robots.Add(rob);
            rob.Team = 2;
            rob.State.Name = name;
            rob.AI_File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libai.so");
            rob.SetFieldOffset(new X.Vector3(fi.Dimension.X / 2, 0, -fi.Dimension.Y / 2));
            SimulationEngine.GlobalInstancePort.Insert(rob);
            Frames(10);
            return rob;
        }

        static Robot At(X.Vector3 spot, RE_Interface design = null)
        {
            return new Robot(new P.Vector3(spot.X, spot.Y, spot.Z), design ?? Scene.Design());
        }

        static void Frames(int n)
        {
            for (int i = 0; i < n; i++)
                SimulationEngine.GlobalInstancePort.Step(1 / 60.0);
        }

        /// <summary>
        /// AI ticks, each followed by a frame.
        /// </summary>
        static void Ticks(Robot rob, int n)
        {
            for (int i = 0; i < n; i++)
            {
                rob.ExeAI(1, 0, rob.MyActionID);
                Frames(1);
            }
        }

        static void Move(Robot rob, X.Vector3 spot)
        {
            rob.ReplaceMyPose(spot);
            Frames(2);
        }

        static LED_Light Led(Robot rob, COMPONENT_ENUM c)
        {
            return rob.Children.OfType<LED_Light>().Single(l => l.State.Name.StartsWith(c + "--"));
        }

        static void Axles(float left, float right, WheelEntity l, WheelEntity r)
        {
            Assert.Equal(left, l.Wheel.AxleSpeed, 3);
            Assert.Equal(right, r.Wheel.AxleSpeed, 3);
        }

        /// <summary>
        /// The example design made a four-wheel omni robot.
        /// </summary>
        static RE_Interface OmniDesign()
        {
            RE_Interface d = Scene.Design();
            d.type = RobotType.DIY_OMNI;
            foreach (COMPONENT_ENUM c in new[] { COMPONENT_ENUM.FRONT_WHEEL, COMPONENT_ENUM.BACK_WHEEL })
                d.Components.Add(new RE_Component
                {
                    Component = c,
                    Wheel = new WheelDesign { Position = new P.Vector3(0, 0.03f, c == COMPONENT_ENUM.FRONT_WHEEL ? -0.095f : 0.095f), radius = 0.03f, Mass = 0.05f },
                });
            return d;
        }

        [Fact]
        public void DesignBuildsWheeledAndOmniRobots()
        {
            FieldInfo fi = Field();
            Robot rob = Insert(At(SpotA), fi);
            Assert.True(string.IsNullOrEmpty(rob.InitError), rob.InitError);
            Assert.Equal(RobotType.DIY_WHEELED, rob.DIY_Type);
            Assert.Equal(2, rob.chassisShapes.Count);
            Assert.Equal(0.12f, rob.chassisShapes[1].BoxState.Dimensions.X, 5);
            Assert.Equal(-0.095f, rob.LeftWheel.Wheel.State.LocalPose.Position.X, 5);
            Assert.Equal(0.095f, rob.RightWheel.Wheel.State.LocalPose.Position.X, 5);
            Assert.Equal(0.03f, rob.LeftWheel.Wheel.State.Radius, 5);
            Assert.Equal(0.01f, rob.CasterWheelShape.SphereState.Radius, 5);
            Assert.Null(rob.frontWheel);
            Assert.Equal(4, rob.Children.OfType<CS.Rescue.Lib.CLR_IREntity>().Count());
            Assert.Single(rob.Children.OfType<SonarEntity>());
            Assert.Equal(2, rob.Children.OfType<CameraEntity>().Count());
            Assert.Equal(2, rob.Children.OfType<LED_Light>().Count());
            Assert.Equal(2, Led(rob, COMPONENT_ENUM.LED_LIGHT_TEAM).team);
            // US x4, colour 2 x 3, compass, position x2, clock; left, right wheel and LED.
            Assert.Equal(14, rob.SensorPara_Num);
            Assert.Equal(3, rob.ActuatorPara_Num);

            Robot omni = Insert(At(new X.Vector3(-1.2f, 0.02f, 1f), OmniDesign()), fi, "Omni");
            Assert.True(string.IsNullOrEmpty(omni.InitError), omni.InitError);
            Assert.Equal(RobotType.DIY_OMNI, omni.DIY_Type);
            Assert.Equal(-0.095f, omni.frontWheel.Wheel.State.LocalPose.Position.Z, 5);
            Assert.Equal(0.095f, omni.backWheel.Wheel.State.LocalPose.Position.Z, 5);
        }

        [Fact]
        public void StartRunsTheTeamAI()
        {
            FieldInfo fi = Field();
            Robot red = Insert(At(SpotA), fi, "Red");
            // 3 cm short of the field's frame: the AI turns.
            Robot blue = Insert(At(new X.Vector3(1.2f, 0.02f, -1.2f)), fi, "Blue");
            red.Start();
            blue.Start();
            Assert.Equal("Team AI", red.GetTeamName());
            red.Play();
            blue.Play();
            Assert.Equal(PlayState.Playing, red.GetPlayState());
            red.SetOpponentRob(blue);
            red.SetUpdateInfo_ForOppoRob(true);
            red.UpdateObjectInfo(1, 2, 3, 4);
            red.SetSuperObj(5, 6, 2);
            for (int i = 0; i < 15; i++)
            {
                blue.ExeAI(1, 0, blue.MyActionID);
                Ticks(red, 1);
            }
            // Wheel commands times 1.4, then SpeedScaling 2.4: 3 gives 10.08, 2 gives 6.72.
            Axles(10.08f, 10.08f, red.LeftWheel, red.RightWheel);
            Axles(-6.72f, 6.72f, blue.LeftWheel, blue.RightWheel);
            // LED 1 takes the AI's LED command (0); the team LED keeps its colour.
            Assert.Equal(0, Led(red, COMPONENT_ENUM.LED_LIGHT).color);
            Assert.Equal(1, Led(red, COMPONENT_ENUM.LED_LIGHT_TEAM).color);
            Assert.Equal(2, red.GetTeleport());
            Assert.Contains("obj 1 2 3 4", red.GetDebugInfo());
            // Red's message (the object state) and field position reach Blue's AI.
            Assert.EndsWith("oppo 3 159 235", blue.GetDebugInfo());

            red.Stop();
            Frames(15);
            Axles(0, 0, red.LeftWheel, red.RightWheel);
            Assert.Equal(PlayState.Stop, red.GetPlayState());
            Assert.Equal(-1, red.MyActionID);

            blue.AI_File = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".so");
            blue.Start();
            Assert.Equal("TeamName", blue.GetTeamName());
            blue.Play();
            Ticks(blue, 15);
            Axles(0, 0, blue.LeftWheel, blue.RightWheel);
        }

        [Fact]
        public void SensorsReadTheScene()
        {
            Robot rob = Insert(At(SpotA), Field());
            rob.Start();
            int[] data;
            Assert.True(rob.GetData(out data));
            // US front, back, left (nothing within 1.86 m), right; grey floor under both colour
            // sensors; compass; field position (100 per metre from the corner at +X, -Z); clock.
            Assert.Equal(new[] { 38, 22, 186, 148, 153, 153, 153, 153, 153, 153, 0, 159, 235, 0 }, data);

            Move(rob, SpotB);
            Frames(1);
            rob.ExeAI(4, 5, 0);
            Assert.Contains("pos 159 235 clock 4", rob.GetDebugInfo());
            rob.ExeAI(4, 0, 0);
            Assert.Contains("CS1 255 153 0 CS2 153 153 153 compass 0 pos 228 92", rob.GetDebugInfo());

            rob.SetTime(7);
            rob.SetPose(SpotB, new X.Vector3(0, 45.5f, 0));
            Frames(90);
            rob.GetData(out data);
            Assert.Equal(45, data[10]);
            Assert.Equal(8, data[13]);
            rob.bInBlindArea = true;
            Frames(1);
            rob.GetData(out data);
            Assert.Equal(new[] { 0, 0 }, data.Skip(11).Take(2));
        }

        [Fact]
        public void StopsWithLedGiveFindAndUnload()
        {
            Robot rob = Insert(At(SpotB), Field());
            rob.Start();
            rob.Play();
            // The AI stops with LED 1 over the object box: the 41st stopped tick gives FindObject.
            Ticks(rob, 40);
            Assert.Equal(Robot.SearchState.FindObjectStart, rob.RobSearchState);
            Ticks(rob, 1);
            Assert.Equal(Robot.SearchState.FindObject, rob.RobSearchState);
            Assert.Equal(SpotB.X, rob.RulePos_Unload.Pos.X, 4);
            rob.StartSearch();
            Assert.Equal(Robot.SearchState.Search, rob.RobSearchState);
            Assert.Equal(new X.Vector3(100, 100, 100), rob.RulePos_Unload.Pos);

            // LED 2 over the special zone; moving off drops back to Search.
            Move(rob, Zone);
            Ticks(rob, 20);
            Assert.Equal(Robot.SearchState.UnloadObjectStart, rob.RobSearchState);
            Move(rob, SpotA);
            Ticks(rob, 1);
            Assert.Equal(Robot.SearchState.Search, rob.RobSearchState);
            Move(rob, Zone);
            Ticks(rob, 41);
            Assert.Equal(Robot.SearchState.UnloadObject, rob.RobSearchState);
            Assert.Equal(Zone.Z, rob.RulePos_Unload.Pos.Z, 4);
        }

        [Fact]
        public void FrontCameraIsColourCodedBySavedRanges()
        {
            string file = Path.Combine(CSF.Get(CSFolder.Config), "Rescue", "Colors.xml");
            byte[] shipped = File.ReadAllBytes(file);
            try
            {
                // A red floor patch beside the example layout's objects.
                FieldInfo fi = Field(new BoxInfo(1.0f, -0.8f, 0.3f, 0.3f, 0.0008f, 1, 0, 0));
                Robot rob = new Robot(0, new P.Vector3(1.0f, 0.02f, -0.8f), Scene.Design(), true);
                // Red in HSL (hue, saturation, lightness, 0..255).
                rob.colors = new List<Robot.ColorRange> { new Robot.ColorRange("red", 0, 200, 100, 10, 255, 160) };
                rob.SaveColorRanges();
                Assert.Contains("<Name>red</Name>", File.ReadAllText(file));
                rob.colors = null;
                rob.CS_Cat = 2;
                rob.bShowFrontCam = true;
                rob.bColorCodedImage = true;
                // Initialize loads the saved ranges and builds the lookup table.
                Insert(rob, fi);
                Assert.Equal(10, rob.colors.Single().Max1);
                int value = rob.colors[0].Value;
                Assert.Equal(value, rob.FrontCamBMP.GetPixel(40, 40).ToArgb() & 0xffffff);
                // Over the trap's pure blue centre nothing matches: grey.
                Move(rob, new X.Vector3(0.6f, 0.02f, 0.3f));
                Assert.Equal(0x888888, rob.FrontCamBMP.GetPixel(40, 40).ToArgb() & 0xffffff);
            }
            finally
            {
                File.WriteAllBytes(file, shipped);
            }
        }

        [Fact]
        public void AxleSpeedsRampToClampedTargets()
        {
            FieldInfo fi = Field();
            Robot rob = Insert(At(SpotA), fi);
            // Targets times SpeedScaling 2.4, ramped by Acceleration 60 per second, within +-36.
            rob.SetSpeed(10, -10);
            Frames(10);
            Axles(10, -10, rob.LeftWheel, rob.RightWheel);
            Frames(30);
            Axles(33.6f, -33.6f, rob.LeftWheel, rob.RightWheel);
            rob.SetSpeed(20f, -20f);
            Frames(5);
            Axles(36, -36, rob.LeftWheel, rob.RightWheel);
            rob.SetSpeedAvata(0.5f, -0.5f);
            Frames(20);
            Axles(21, -21, rob.LeftWheel, rob.RightWheel);
            // Both zero stops at once.
            rob.SetSpeedAvata(0, 0);
            Frames(1);
            Axles(0, 0, rob.LeftWheel, rob.RightWheel);
            rob.IsEnabled = false;
            rob.SetSpeed(5f, 5f);
            Frames(5);
            Axles(0, 0, rob.LeftWheel, rob.RightWheel);

            rob.SetPose(new X.Vector3(0.3f, 0.02f, 1f), new X.Vector3(0, 90, 0));
            Assert.Equal(0.3f, rob.GetPosition().X);
            Assert.Equal(SpotA.X, rob.Position.X);
            Frames(1);
            Assert.Equal(0.3f, rob.Position.X);
            Assert.Equal(Math.PI / 2, rob.CurrentHeading, 3);

            // The back wheel takes the front target and the front wheel the back target.
            Robot omni = Insert(At(new X.Vector3(-1.2f, 0.02f, 1f), OmniDesign()), fi, "Omni");
            omni.SetSpeed(1, 2, 3, 4);
            Frames(15);
            Axles(2.4f, 4.8f, omni.LeftWheel, omni.RightWheel);
            Axles(7.2f, 9.6f, omni.backWheel, omni.frontWheel);
            omni.SetSpeed(1f, -2f, 3f, -20f);
            Frames(50);
            Axles(2.4f, -4.8f, omni.LeftWheel, omni.RightWheel);
            Axles(7.2f, -36, omni.backWheel, omni.frontWheel);
            omni.SetVelocity_Omni(1, 0, 0.5f);
            Frames(40);
            Axles(2.897f, 0.497f, omni.LeftWheel, omni.RightWheel);
            Axles(-2.897f, -0.497f, omni.backWheel, omni.frontWheel);
        }

        [Fact]
        public void HelpersBuildShapesAndPosesFromDegrees()
        {
            RE_Interface design = Scene.Design();
            Assert.Null(DIY_Helper.FindComponent(design, COMPONENT_ENUM.FRONT_WHEEL));
            RE_Component chassis = DIY_Helper.FindComponent(design, COMPONENT_ENUM.CHASSIS);
            Assert.Same(design.Components[0], chassis);
            P.Vector3 turn = new P.Vector3(90, 90, 0);
            chassis.Linker.BoxShapes[0].rotation = turn;
            chassis.Linker.SphereShapes.Add(new SphereParameter { rotation = turn, mass = 0.1f, position = new P.Vector3(0, 0.01f, 0), radius = 0.02f });
            List<BoxShape> boxes = DIY_Helper.GetBoxShapes(chassis);
            Assert.Equal(2, boxes.Count);
            Assert.Equal(0.045f, boxes[0].State.LocalPose.Position.Y);
            Assert.Equal(0.18f, boxes[0].BoxState.Dimensions.Z);
            Assert.Equal(0.4f, boxes[0].State.Mass);
            Assert.Equal(0.8f, boxes[0].State.DiffuseColor.Z);
            List<SphereShape> spheres = DIY_Helper.GetSphereShapes(chassis);
            Assert.Equal(0.02f, spheres.Single().SphereState.Radius);
            // 90 degrees about X times 90 about Y: +X turns (about Y first) to -Z, then to +Y.
            foreach (P.Quaternion q in new[] { boxes[0].State.LocalPose.Orientation, spheres[0].State.LocalPose.Orientation,
                DIY_Helper.GetPose(new P.Vector3(1, 2, 3), turn).Orientation })
            {
                X.Vector3 v = X.Vector3.Transform(new X.Vector3(1, 0, 0), TypeConversion.ToXNA(q));
                Assert.Equal(0, v.X, 3);
                Assert.Equal(1, v.Y, 3);
                Assert.Equal(0, v.Z, 3);
            }
            Assert.Equal(3, DIY_Helper.GetPose(new P.Vector3(1, 2, 3), turn).Position.Z);
        }

        /// <summary>
        /// Unloads the robots' AIs, also after a failed test (a loaded copy must not be
        /// overwritten), and deletes the copies.
        /// </summary>
        public void Dispose()
        {
            foreach (Robot rob in _robots)
            {
                rob.UnLoadAI();
                File.Delete(Path.Combine(CSF.Get(CSFolder.Temp), "CSR", rob.State.Name + ".dll"));
            }
        }
    }
}
