/*
 * Runs the match's side entities through the one global simulation engine port, one xUnit fact per
 * entity. Each fact clears the engine, inserts the entity (often under a parent VisualEntity),
 * steps the engine by fixed intervals and checks what can be seen from outside: the MCI command
 * log, spoken text, texture pixels, positions, debug strings or the current camera view. Pixels
 * and Drawn read back the XNA Texture2D, which keeps the pixels handed to SetData, so drawing is
 * checked by counting one colour inside a rectangle. Some facts also touch process-wide state (an
 * environment variable, the X display, temp files) and undo it in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using CS.Base.Doc;
using CS.Rescue.Lib;
using CS.Rescue.Map;
using Microsoft.Ccr.Core;
using Microsoft.Robotics.Simulation.Engine;
using Microsoft.Robotics.Simulation.Physics;
using Xunit;
using Color = System.Drawing.Color;
using P = Microsoft.Robotics.PhysicalModel;
using X = Microsoft.Xna.Framework;

namespace CS.Rescue.Lib.Tests
{
    /// <summary>
    /// The match's side entities: music, speech, scoreboard, LEDs, the wandering agent, timed
    /// objects, gems, the preset view and the IR sensor.
    /// </summary>
    public class EntityTests
    {
        /// <summary>
        /// Every fact works on this single process-wide port, so each begins with Clear to drop
        /// entities a previous fact inserted.
        /// </summary>
        static SimulationEnginePort Engine { get { return SimulationEngine.GlobalInstancePort; } }

        [Fact]
        public void MusicCommandsReachMciInOrder()
        {
            // MCI_LOG names a temp file, and the final assertion reads the commands back from it
            // line by line.
            string log = Path.GetTempFileName();
            string song = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("MCI_LOG", log);
            try
            {
                // A player with no file name and one given a path that does not exist both refuse
                // to Start; Start succeeds only once MusicFileName names the real temp file.
                Assert.False(new RE_MusicPlayer().Start());
                RE_MusicPlayer music = new RE_MusicPlayer(song + ".missing");
                Assert.False(music.Start());
                music.MusicFileName = song;
                Assert.True(music.Start());
                music.Play();
                music.Pause();
                // Play after Pause is expected as "resume", not "play"; with bLoop set, the next
                // Play is expected as "play MediaFile REPEAT".
                music.Play();
                music.bLoop = true;
                music.Play();
                music.Pause();
                music.Resume();
                Assert.Equal(PlayState.Playing, music.GetPlayState());
                music.Stop();
                Assert.Equal(new[] { "close MediaFile", "open \"" + song + "\" type mpegvideo alias MediaFile",
                    "play MediaFile", "pause MediaFile", "resume MediaFile", "play MediaFile REPEAT",
                    "pause MediaFile", "resume MediaFile", "close MediaFile" }, File.ReadAllLines(log));
            }
            finally
            {
                // Runs even when an assertion fails, so later facts do not inherit MCI logging or
                // leftover temp files.
                Environment.SetEnvironmentVariable("MCI_LOG", null);
                File.Delete(log);
                File.Delete(song);
            }
        }

        [Fact]
        public void SpeakerSpeaksOnceWhilePlayingThenWaits()
        {
            Engine.Clear();
            RE_Speaker speaker = new RE_Speaker();
            Engine.Insert(speaker);
            // Voice is a private field, so reflection fetches it; its Spoken list is what the
            // voice actually said.
            SpeechLib.SpVoice voice = (SpeechLib.SpVoice)typeof(RE_Speaker)
                .GetField("Voice", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(speaker);
            // Passed by ref to GetPlayState; it must still be 0 while playing and 2 after two
            // calls in the Wating state.
            int waits = 0;

            // Stop (after Start) and Pause hold while the voice is idle.
            speaker.Start();
            speaker.Speak(0, "hello");
            Engine.Step(0.1);
            Assert.Empty(voice.Spoken);
            Assert.Equal(PlayState.Stop, speaker.GetPlayState(ref waits));
            speaker.Pause();
            Engine.Step(0.1);
            Assert.Equal(PlayState.Pause, speaker.GetPlayState(ref waits));
            Assert.Empty(voice.Spoken);

            // Play switches to Playing at once, before any engine step.
            speaker.Play();
            Assert.Equal(PlayState.Playing, speaker.GetPlayState(ref waits));
            Assert.Equal(0, waits);
            Engine.Step(0.1);
            Engine.Step(0.1);
            speaker.Speak(0, "");
            speaker.NewAction(3);
            Engine.Step(0.1);
            // After three steps "hello" has been said exactly once, and the empty text given for
            // slot 0 adds nothing to Spoken.
            Assert.Equal(new[] { "hello" }, voice.Spoken);

            // Text queued for slot 1 just before Stop is never said: after Stop, Play and a step,
            // Spoken is unchanged and the speaker reports Wating.
            speaker.Speak(1, "dropped");
            speaker.Stop();
            speaker.Play();
            Engine.Step(0.1);
            Assert.Equal(new[] { "hello" }, voice.Spoken);
            Assert.Equal(PlayState.Wating, speaker.GetPlayState(ref waits));
            speaker.GetPlayState(ref waits);
            Assert.Equal(2, waits);
        }

        /// <summary>
        /// GetData copies nothing when SetData was never called, so the array stays all zeros,
        /// which no opaque colour matches.
        /// </summary>
        static uint[] Pixels(VisualEntity e)
        {
            Microsoft.Xna.Framework.Graphics.Texture2D t = e.Meshes[0].Textures[0];
            uint[] px = new uint[t.Width * t.Height];
            t.GetData(px);
            return px;
        }

        /// <summary>
        /// Whether the colour (texture order 0xAABBGGRR) is in the rectangle of the 1040-wide
        /// board texture.
        /// </summary>
        static void Drawn(VisualEntity board, Color c, int x, int y, int w, int h, bool drawn = true)
        {
            uint[] px = Pixels(board);
            // Packs the colour as opaque 0xAABBGGRR. For example, Color.Red (255, 0, 0) gives
            // 0xFF0000FF and Color.Blue gives 0xFFFF0000, the same constants the LED fact uses.
            uint v = 0xFF000000u | (uint)c.B << 16 | (uint)c.G << 8 | c.R;
            int n = 0;
            for (int j = y; j < y + h; j++)
                for (int i = x; i < x + w; i++)
                    if (px[j * 1040 + i] == v)
                        n++;
            // With drawn false, this asserts the colour is absent from the rectangle.
            Assert.True(drawn == n > 0, c.Name + " at " + x + "," + y);
        }

        [Fact]
        public void ScoreboardDrawsTheBoardIntoItsTexture()
        {
            Engine.Clear();
            VisualEntity stand = new VisualEntity();
            TM_Scoreboard board = new TM_Scoreboard(new P.Vector3(0, 1.2f, 1.6f), "Scoreboard.obj", null);
            board.FieldType = 1;
            board.GameTime = "08:00";
            board.BlueA_FoundGems.Add(GemType.Cyan);
            stand.InsertEntity(board);
            Engine.Insert(stand);
            // Moving the board moves its parent: the stand's Position must become (1, 2, 3).
            board.ReplaceMyPose(new X.Vector3(1, 2, 3), new X.Vector3(0, 90, 0));

            Color[] clock = { Color.SpringGreen, Color.Chocolate, Color.Violet };
            // Statuses 0, 1 and 2 must show SpringGreen, Chocolate and Violet in the clock area at
            // (305, 150). Each 0.5 s step lets a redraw fall due.
            for (int status = 0; status < 3; status++)
            {
                board.GameStatus = status;
                Engine.Step(0.5);
                Drawn(board, clock[status], 305, 150, 420, 80);
            }
            // Redrawn only every 0.5 s: the clock keeps its colour for now.
            board.GameStatus = 0;
            Engine.Step(0.1);
            Drawn(board, clock[2], 305, 150, 420, 80);
            Assert.Equal(new X.Vector3(1, 2, 3), stand.Position);
            // Blue is expected in the left strip and red in the right strip at y 60..110; BlueA's
            // cyan gem is expected in the 40x80 cell at (10, 160).
            Drawn(board, Color.Blue, 0, 60, 320, 50);
            Drawn(board, Color.Red, 712, 60, 320, 50);
            Drawn(board, Color.Cyan, 10, 160, 40, 80);
            Drawn(board, Color.Blue, 150, 160, 170, 80);

            // Any other field type: the two-level layout, redrawn every frame, clock always violet.
            board.FieldType = 2;
            Engine.Step(0.01);
            Drawn(board, Color.Violet, 325, 150, 380, 80);
            // In the two-level layout the same cyan gem is expected at (106, 136) and no longer at
            // (10, 160).
            Drawn(board, Color.Cyan, 106, 136, 40, 80);
            Drawn(board, Color.Cyan, 10, 160, 40, 80, false);
        }

        [Fact]
        public void ScoreBoardSpriteDrawsTheBoardIntoItsTexture()
        {
            Engine.Clear();
            VisualEntity stand = new VisualEntity();
            // Drawn indexes rows of 1040 pixels, the third constructor argument here.
            ScoreBoardSprite sprite = new ScoreBoardSprite(2.6f, 0.625f, 1040, 250, SpritePivotType.Center, new P.Vector3(0, 1, 0));
            sprite.FieldType = 1;
            sprite.GameStatus = 1;
            sprite.GameTime = "08:00";
            sprite.RedA_FoundGems.Add(GemType.Red);
            stand.InsertEntity(sprite);
            Engine.Insert(stand);
            sprite.ReplaceMyPose(new X.Vector3(1, 2, 3), new X.Vector3(0, 90, 0));
            Engine.Step(0.1);

            Assert.Equal(new X.Vector3(1, 2, 3), stand.Position);
            Drawn(sprite, Color.Blue, 0, 60, 320, 50);
            // RedA's red gem is expected in the cell at (722, 160), and GameStatus 1 gives the
            // Chocolate clock, as on the scoreboard.
            Drawn(sprite, Color.Red, 722, 160, 40, 80);
            Drawn(sprite, Color.Chocolate, 305, 150, 420, 80);
        }

        [Fact]
        public void LedBlinksByColourAndShowsTeam()
        {
            Engine.Clear();
            LED_Light led = new LED_Light(new SphereShape(new SphereShapeProperties(0.01f, new P.Pose(), 0.016f)), new P.Vector3());
            Engine.Insert(led);
            List<uint> seen = new List<uint>();
            // Records pixel 0 of the LED texture after each 0.1 s step, so seen holds one colour
            // per step.
            Action<int> step = n =>
            {
                for (int i = 0; i < n; i++)
                {
                    Engine.Step(0.1);
                    seen.Add(Pixels(led)[0]);
                }
            };
            const uint White = 0xFFFFFFFF, Red = 0xFF0000FF, Gray = 0xFF888888, Blue = 0xFFFF0000;
            led.color = 1;
            step(6);
            led.color = 0;
            step(1);
            led.color = 2;
            step(1);
            led.team = 0;
            step(1);
            led.team = 1;
            led.color = 0;
            step(1);
            // Expected trace: colour 1 blinks White, White, Red, Red, Red, White over six steps;
            // colour 0 gives Gray; colour 2 gives Red; team 0 (colour still 2) gives Blue; team 1
            // with colour 0 gives Red.
            Assert.Equal(new[] { White, White, Red, Red, Red, White, Gray, Red, Blue, Red }, seen);
        }

        [Fact]
        public void AgentStepsOnlyAlongFreeHeadings()
        {
            FieldDesigner fd = Scene.Field();
            List<VisualEntity> obs = new List<VisualEntity>();
            IAgent agent = new IAgent("Agent.obj", fd, obs);
            // The list is shared: the agent now meets itself among its obstacles.
            obs.Add(agent);
            X.Vector3 p0 = agent.Position;

            // One step from p0 with p0 at field point (fx, fz) and obstacles at the (x, z) offsets.
            // A step lasts the time since the last one, at most 0.1 s.
            Func<float, float, float[], X.Vector3> step = (fx, fz, xz) =>
            {
                // Sleeping 110 ms makes the time since the last step pass the 0.1 s cap, so every
                // step lasts the full 0.1 s.
                Thread.Sleep(110);
                // Shifts the field rather than the agent. For example, fx = 0 and fz = 1.02 put
                // the field at (p0.X, 0, p0.Z - 1.02).
                fd.Position = new P.Vector3(p0.X - fx, 0, p0.Z - fz);
                // Keeps index 0, the agent itself, and replaces the rest with obstacles at p0 plus
                // each (x, z) pair.
                obs.RemoveRange(1, obs.Count - 1);
                for (int i = 0; i < xz.Length; i += 2)
                    obs.Add(new VisualEntity { Position = p0 + new X.Vector3(xz[i], 0, xz[i + 1]) });
                // The facts below expect a zero offset when the agent stays, so ResetPose must
                // bring it back to p0; the returned offset is then this single step's move.
                agent.ResetPose();
                agent.Move();
                agent.Update(new FrameUpdate());
                return agent.Position - p0;
            };

            // The free spawn point: a step of 0.1 s at up to 0.06 m/s.
            X.Vector3 d = step(p0.X, p0.Z, new float[0]);
            // 0.1 s at 0.06 m/s is at most 0.006 m; the range allows some slack above that and
            // rules out standing still.
            Assert.InRange(d.Length(), 0.001f, 0.0075f);

            // 0.13 m inside the +Z limit with an obstacle 0.215 m to +X: it moves away from both.
            d = step(0, 1.02f, new[] { 0.215f, 0 });
            // The step must be non-zero, with both its X and Z parts below 30% of its length, so
            // it heads mostly toward -X or -Z.
            Assert.True(d.Length() > 0 && d.X < 0.3f * d.Length() && d.Z < 0.3f * d.Length(), d.ToString());

            // Boxed in by that edge straight ahead (+Z) and obstacles at +X, -X and -Z: it stays.
            Assert.Equal(X.Vector3.Zero, step(0, 1.02f, new[] { 0.215f, 0, -0.215f, 0, 0, -0.215f }));

            // The stone's corner (x >= 0.45, z <= -0.35) straight behind (-Z) and diagonally at
            // +X-Z, obstacles on the other sides: it stays.
            Assert.Equal(X.Vector3.Zero, step(0.475f, -0.225f, new[] { 0.18f, 0, -0.215f, 0, 0, 0.215f }));
        }

        static string ObjectInfo(DIY_WheelWithArm_RobotEntity rob)
        {
            // Takes the four numbers after "obj " in the robot's debug text, or an empty string
            // when there are none.
            return Regex.Match(rob.GetDebugInfo(), @"obj (\d+ \d+ \d+ \d+)").Groups[1].Value;
        }

        [Fact]
        public void TimedObjectShowsHidesAndTellsBothAIs()
        {
            Engine.Clear();
            string ai = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libai.so");
            DIY_WheelWithArm_RobotEntity[] robs = new DIY_WheelWithArm_RobotEntity[2];
            for (int i = 0; i < 2; i++)
            {
                // The two robots start at x = -1 and x = +1, both farther than 0.33 m from the
                // object at the origin.
                robs[i] = new DIY_WheelWithArm_RobotEntity(new P.Vector3(i * 2 - 1, 0.02f, 0), Scene.Design());
                robs[i].State.Name = "Robot" + i;
                Assert.True(robs[i].LoadAI(ai));
            }
            DIY_WheelWithArm_RobotEntity blue = robs[0], red = robs[1];
            try
            {
                RE_TriAngleMeshEntity timed = new RE_TriAngleMeshEntity(new P.Vector3(0, 0.02f, 0), "SuperObject.obj", null);
                // Red is passed first, then blue.
                timed.SetRobots(red, blue);
                // Shown 2..5 s, hidden 20..59 s: the two lengths never match.
                timed.SetShowTime(4, 40);
                Engine.Insert(timed);

                int t = 0;
                blue.SetTime(t);
                Engine.Step(1);
                string first = ObjectInfo(red);
                // A hidden object sits beyond x = 1000, so the loop runs while the object is
                // shown, for at most 10 s, and blue must report each second the same info red got
                // first.
                while (timed.Position.X < 1000 && t < 10)
                {
                    Assert.Equal(first, ObjectInfo(blue));
                    blue.SetTime(++t);
                    Engine.Step(1);
                }
                // Field position (1.2 - x, z + 0.9) * 100; on the first appearance the seconds left.
                int shown = t - 1;
                // With the object at the origin, (1.2 - 0) * 100 = 120 and (0 + 0.9) * 100 = 90.
                // Third field 1 means shown; if the loop exits at t = 4, the expected info is "120
                // 90 1 3".
                Assert.Equal("120 90 1 " + shown, first);
                string hide = ObjectInfo(blue);
                Assert.Equal(hide, ObjectInfo(red));
                Assert.StartsWith("120 90 0 ", hide);
                // Skips the 9 characters of "120 90 0 " to read the hide length.
                int hidden = int.Parse(hide.Substring(9));

                // Back after the hide length, but only once no robot is within 0.33 m.
                blue.SetTime(shown + hidden - 1);
                Engine.Step(1);
                Assert.True(timed.Position.X > 1000);
                // At 0.3 m, red is within 0.33 m, so at the hide's end the object stays away and
                // both robots keep the hide info; at 0.34 m the next step brings it back to its
                // start point.
                red.Position = new X.Vector3(0.3f, 0.02f, 0);
                blue.SetTime(shown + hidden);
                Engine.Step(1);
                Assert.True(timed.Position.X > 1000);
                Assert.Equal(hide, ObjectInfo(red));
                red.Position = new X.Vector3(0.34f, 0.02f, 0);
                Engine.Step(1);
                Assert.Equal(new X.Vector3(0, 0.02f, 0), timed.Position);
                Assert.Equal("120 90 1 " + shown, ObjectInfo(red));
                Assert.Equal("120 90 1 " + shown, ObjectInfo(blue));
            }
            finally
            {
                foreach (DIY_WheelWithArm_RobotEntity rob in robs)
                {
                    rob.UnLoadAI();
                    // Deletes the file named after each robot in the CSR temp folder, even when an
                    // assertion failed.
                    File.Delete(Path.Combine(CSF.Get(CSFolder.Temp), "CSR", rob.State.Name + ".dll"));
                }
            }
        }

        [Fact]
        public void GemTakesQueuedPoseOnNextFrame()
        {
            Engine.Clear();
            RE_GEM gem = new RE_GEM(new P.Vector3(0.3f, 0.02f, 0.1f), GemType.Red, "Gem_Red.obj");
            Engine.Insert(gem);
            gem.SetPose(new X.Vector3(1, 0.02f, -0.5f));
            // SetPose leaves Position unchanged until the next engine step applies it.
            Assert.Equal(new X.Vector3(0.3f, 0.02f, 0.1f), gem.Position);
            Engine.Step(0.1);
            Assert.Equal(new X.Vector3(1, 0.02f, -0.5f), gem.Position);
        }

        /// <summary>
        /// Updates the entity while the X key is held (xdotool on the test's display).
        /// </summary>
        static void UpdateWithKeyHeld(VisualEntity e, string key)
        {
            // xdotool holds the key for about 2 s, and the Update after 1 s falls inside that
            // hold. WaitForExit lets the key go up before the next call; this needs an X display
            // and xdotool.
            using (Process xdo = Process.Start(new ProcessStartInfo("xdotool", "keydown " + key + " sleep 2 keyup " + key) { UseShellExecute = false }))
            {
                Thread.Sleep(1000);
                e.Update(new FrameUpdate());
                xdo.WaitForExit();
            }
        }

        [Fact]
        public void HeldKeySendsThePresetView()
        {
            Engine.Clear();
            ViewUpdateEntity view = new ViewUpdateEntity();
            view.FieldID = 2;
            view.Category = 2;
            Engine.Insert(view);
            Engine.Step(0.1);
            // With no key held, a step sets no view.
            Assert.Null(Engine.CurrentView);

            UpdateWithKeyHeld(view, "h");
            Assert.Equal(new P.Vector3(0.11f, 2.83f, 7.92f), Engine.CurrentView.EyePosition);
            Assert.Equal(new P.Vector3(0.11f, 0.27f, 9.64f), Engine.CurrentView.LookAtPoint);

            view.FieldID = 1;
            view.Category = 1;
            UpdateWithKeyHeld(view, "Home");
            Assert.Equal(new P.Vector3(0.12f, 1.98f, -1.13f), Engine.CurrentView.EyePosition);

            view.FieldID = 3;
            // For FieldID 3 the view is still set, but its eye is the zero vector.
            view.UpdateCameraView();
            Assert.Equal(new P.Vector3(), Engine.CurrentView.EyePosition);
        }

        [Fact]
        public void IrReadsNearestOfThreeRaysOrFullRangeAndNotifiesItsPort()
        {
            Engine.Clear();
            VisualEntity holder = new VisualEntity();
            CLR_IREntity ir = new CLR_IREntity(new P.Pose(new P.Vector3()));
            holder.InsertEntity(ir);
            Engine.Insert(holder);
            Port<RaycastResult> notified = new Port<RaycastResult>();
            ir.Register(notified);
            // The rays go along -Z at -3, 0 and +3 degrees: a wall 1 m ahead and a post at 0.5 m
            // that only the first ray (x = +0.026 there) meets.
            SingleShapeEntity wall = Box(new P.Vector3(0, 0, -1.05f), new P.Vector3(1, 0.2f, 0.1f));
            SingleShapeEntity post = Box(new P.Vector3(0.0275f, 0, -0.51f), new P.Vector3(0.025f, 0.2f, 0.02f));
            Engine.Step(0.2);
            // The post's near face is at z = -0.51 + 0.01 = -0.5. Along the 3 degree ray that is
            // 0.5 / cos 3° ≈ 0.5007 m, inside the range; the wall's face at -1.0 gives the 1 m
            // reading later.
            Assert.InRange(ir.Distance, 0.499f, 0.503f);
            // The scan reaches the registered port, its nearest impact at the sensor's distance.
            RaycastResult result;
            Assert.True(notified.Test(out result));
            P.Vector3 origin = ir.RaycastProperties.OriginPose.Position;
            double nearest = double.MaxValue;
            foreach (RaycastImpactPoint impact in result.ImpactPoints)
                nearest = Math.Min(nearest, new X.Vector3(impact.Position.X - origin.X, impact.Position.Y - origin.Y, impact.Position.Z - origin.Z).Length());
            // The nearest impact, measured from the scan's origin pose, must match Distance to 4
            // decimals.
            Assert.Equal(ir.Distance, nearest, 4);

            post.Dispose();
            Engine.Step(0.2);
            Assert.InRange(ir.Distance, 0.999f, 1.001f);
            // A hit on the sensor's own material is skipped: full range, not the last reading.
            wall.Dispose();
            // The "SickLRF" material name marks this box as the sensor's own material.
            SingleShapeEntity own = new SingleShapeEntity(new BoxShape(new BoxShapeProperties("SickLRF", 1, new P.Pose(), new P.Vector3(1, 0.2f, 0.1f))), new P.Vector3(0, 0, -1.05f));
            Engine.Insert(own);
            Engine.Step(0.2);
            // With the only hit skipped, the reading is 1.86, and it stays 1.86 once nothing is in
            // front.
            Assert.Equal(1.86f, ir.Distance);
            own.Dispose();
            Engine.Step(0.2);
            Assert.Equal(1.86f, ir.Distance);

            // A second Register throws, so the sensor takes only one port.
            Assert.Throws<InvalidOperationException>(() => ir.Register(new Port<RaycastResult>()));
        }

        static SingleShapeEntity Box(P.Vector3 position, P.Vector3 size)
        {
            SingleShapeEntity box = new SingleShapeEntity(new BoxShape(new BoxShapeProperties(1, new P.Pose(), size)), position);
            Engine.Insert(box);
            return box;
        }
    }
}
