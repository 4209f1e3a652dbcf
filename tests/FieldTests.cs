using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CS.Base.Doc;
using CS.Rescue.Map;
using Microsoft.Xna.Framework;
using Xunit;
using THF = CS.Rescue.Lib.TreasureHuntField;

namespace CS.Rescue.Lib.Tests
{
    /// <summary>
    /// The field FieldDesigner builds from example/layout.xml, and what is made from it.
    /// </summary>
    public class FieldTests
    {
        [Fact]
        public void LayoutFillsFieldInfoAndZoneGrid()
        {
            FieldDesigner fd = Scene.Field();
            FieldInfo fi = fd.field_info;
            Assert.Equal(new Vector2(3.6f, 2.7f), fi.Dimension);
            Assert.Equal(12, fi.all_Boxs.Count);    // walls 2, obstacle, object box, trap 5, swamp, zone, road
            Assert.Equal("Black20 Cyan15 Red10", string.Join(" ", fi.all_gem.Select(g => g.type + "" + g.score)));
            Assert.Equal(new[] { 0f, 90f, 180f, 270f }, fi.ResetPt.Select(p => p.W));
            Assert.Equal(new Vector4(-1, 0, 0, 270), fi.StartPoint_BlueA);
            Assert.Equal(fi.StartPoint_RedA, fi.TeleportRed[0]);
            Assert.Equal(new Vector4(0.2f, 0.16f, 0.3f, 180), fi.TeleportRed[3]);

            // Query, grid bit, centre, half size: in 1 cell within each edge, out 1 cell beyond.
            var zones = new (Func<float, float, bool> q, int bit, float x, float z, float hw, float hh)[]
            {
                (fd.IsInSpecialZone, 8, 0, -0.2f, 0.25f, 0.2f),
                (fd.IsInSwampLand, 16, -0.4f, 0.4f, 0.15f, 0.1f),
                (fd.IsInTrap, 4, 0.6f, 0.3f, 0.05f, 0.05f),     // the trap's middle third
                ((x, z) => fd.IsInObjectBox(x, z) == FieldObjectType.BALL_100, 1, -0.6f, -0.5f, 0.1f, 0.1f),
                ((x, z) => fd.IsInArea(x, z, 0, GameAreaType.Obstacle), 2, 0.6f, -0.4f, 0.15f, 0.05f),
            };
            foreach (var z in zones)
            {
                Assert.Equal(z.bit, fd.GetPointType(z.x, z.z));
                foreach (float s in new[] { -1, 1 })
                {
                    Assert.True(z.q(z.x + s * (z.hw - 0.006f), z.z) && z.q(z.x, z.z + s * (z.hh - 0.006f)), "in " + z.bit);
                    Assert.False(z.q(z.x + s * (z.hw + 0.006f), z.z) || z.q(z.x, z.z + s * (z.hh + 0.006f)), "out " + z.bit);
                }
            }
            Assert.Equal(0, fd.GetPointType(0, 0.75f));     // a road sets no bit
            Assert.False(fd.IsOutField_NoFrame(1.8f, 1.35f) || fd.IsOutField_WithFrame(1.9f, 1.45f) || fd.IsInBlindArea(0, 0));

            // The small field never gets blind areas.
            FieldDesigner small = Build(FieldType.Opaque, true);
            Assert.Equal(new Vector2(2.4f, 1.8f), small.field_info.Dimension);
            Assert.Equal(12, small.field_info.all_Boxs.Count);
            Assert.True(small.IsOutField_NoFrame(1.22f, 0) && !small.IsOutField_NoFrame(1.2f, 0.9f));
            Assert.True(small.IsOutField_WithFrame(0, 1.02f) && !small.IsOutField_WithFrame(1.3f, 1f));

            // Three blind areas, each with four border strips (above, below, right, left).
            FieldDesigner blind = Build(FieldType.Transparent, true);
            List<BoxInfo> b = blind.field_info.all_Boxs;
            Assert.Equal(24, b.Count);
            for (int i = 12; i < 24; i += 4)
                Assert.True(blind.IsInBlindArea(b[i].cx, (b[i].cz + b[i + 1].cz) / 2));
        }

        [Fact]
        public void MaskImagesSetFlippedZoneBits()
        {
            InTemp(dir =>
            {
                string black = Mask(dir, 720, 540, 10), white = Mask(dir, 720, 540, 0);
                FieldDesigner fd = Scene.Field();
                bool ok;
                Assert.Null(CloseFormDuring(() => fd.InitFieldMapInfo(black, white, black, white, black), out ok));
                Assert.True(ok);
                // Pixels 0..9 of both axes land in the far corner, cells x 711..720 and y 531..540.
                Assert.Equal(1 | 8 | 2, fd.GetPointType(1.77f, 1.32f));
                Assert.Equal(0, fd.GetPointType(-1.77f, -1.32f));
                // A missing file, or a mask sized for the small field, is shown and refused.
                Assert.NotNull(CloseFormDuring(() => fd.InitFieldMapInfo(white, white, white, white, dir + "/none.png"), out ok));
                Assert.False(ok);
                string small = Mask(dir, 480, 360, 10);
                Assert.Equal("Field dimemsion is not correct!", CloseFormDuring(() => fd.InitFieldMapInfo(small, small, small, small, small), out ok));
                Assert.False(ok);
            });
        }

        [Fact]
        public void ResetAndPlacingPointsObeyTheRules()
        {
            FieldDesigner fd = Scene.Field();
            // Not in place: the nearest reset point (1, -0.7), free; heading 90 plus -180..179.
            Vector4 p = fd.FindNearestResetPoint(new Vector3(0.9f, 0.1f, -0.6f), Vector3.Zero, new List<Vector3>(), false);
            Assert.Equal(new Vector3(1, 0.032f, -0.7f), new Vector3(p.X, p.Y, p.Z));
            Assert.InRange(p.W, -90, 269);

            // In place from: off the field, obstacle, object box, trap, beside the zone under the opponent.
            Vector3 oppo = new Vector3(0, 0, 0.2f);
            foreach (Vector3 start in new[] { new Vector3(1.75f, 0, 1.3f), new Vector3(0.6f, 0, -0.4f), new Vector3(-0.6f, 0, -0.5f), new Vector3(0.6f, 0, 0.3f), new Vector3(0, 0, 0.02f) })
            {
                p = fd.FindNearestResetPoint(start, Vector3.Zero, new List<Vector3> { oppo }, true);
                Assert.True(Math.Abs(p.X) < 1.68f && Math.Abs(p.Z) < 1.23f && Clear(oppo, p.X, p.Z), p.ToString());
                Assert.False(new[] { GameAreaType.Obstacle, GameAreaType.ObjectBox, GameAreaType.Trap }.Any(t => fd.IsInArea(p.X, p.Z, 0.12f, t)));
                Assert.Equal(fd.IsInSpecialZone(start.X, start.Z), fd.IsInSpecialZone(p.X, p.Z));
            }
            // In the zone, the opponent over all of it: no free spot keeps the zone, so one outside it.
            oppo = new Vector3(0, 0, -0.2f);
            var search = System.Threading.Tasks.Task.Run(() => fd.FindNearestResetPoint(new Vector3(0.1f, 0, -0.1f), Vector3.Zero, new List<Vector3> { oppo }, true));
            Assert.True(search.Wait(5000), "the search never ends");
            p = search.Result;
            Assert.True(Math.Abs(p.X) < 1.68f && Clear(oppo, p.X, p.Z) && !fd.IsInSpecialZone(p.X, p.Z) && !fd.IsInArea(p.X, p.Z, 0.12f, GameAreaType.Obstacle), p.ToString());

            // Placing: off the obstacle, clear of a robot on the first free spot; X over 100 untouched.
            oppo = new Vector3(0.36f, 0, -0.64f);
            Vector3 q = fd.FindNearestPoint_ForPlacing(new Vector3(0.6f, 0.5f, -0.4f), new List<Vector3> { oppo });
            Assert.True(!fd.IsInArea(q.X, q.Z, 0.12f, GameAreaType.Obstacle) && Clear(oppo, q.X, q.Z), q.ToString());
            q = new Vector3(1000, 0, 0);
            Assert.Equal(q, fd.FindNearestPoint_ForPlacing(q, new List<Vector3>()));
        }

        [Fact]
        public void SearchTakesTheNearerFreeSpot()
        {
            // A corridor along X at z = 0 and a post just right of the start: the free spots in
            // reach are 0.16 m left and 0.24 m right; the nearer one wins.
            FieldObjectType stone = FieldObjectType.STONE_LONG_CHESSBOARD;
            FieldDesigner fd = Build(FieldType.Transparent, false, Obj(stone, 1, 0.17f, 1, 0.02f), Obj(stone, 1, -0.17f, 1, 0.02f), Obj(stone, 1.04f, 0, 0.04f, 0.04f));
            Vector4 p = fd.FindNearestResetPoint(new Vector3(1, 0, 0), Vector3.Zero, new List<Vector3>(), true);
            Assert.Equal(0.84, p.X, 3);
            Assert.Equal(0, p.Z, 3);
        }

        [Fact]
        public void SuperGemsAvoidZonesAndEdges()
        {
            // Bands over the whole depth leave only x > 1.4 free: swamp, object box, trap (its
            // middle third), obstacle.
            FieldDesigner fd = Build(FieldType.Transparent, true, Obj(FieldObjectType.SWAMP_LAND, -1.4f, 0, 0.8f, 2.7f),
                Obj(FieldObjectType.BALL_100, -0.6f, 0, 0.8f, 2.7f), Obj(FieldObjectType.TRAP, 0.2f, 0, 2.4f, 8.1f), Obj(FieldObjectType.STONE_LONG_CHESSBOARD, 1, 0, 0.8f, 2.7f));
            for (int i = 0; i < 40; i++)
            {
                Thread.Sleep(1);    // both seed from the clock's millisecond
                int side;
                Vector3 a = fd.GetSuperGemPos_Primary(out side);
                // On its side 0.15 m in from the wall, 0.04 m clear of the obstacle; side 2 is swamp.
                float edge = side == 1 ? a.Z - 1.2f : side == 3 ? a.Z + 1.2f : side == 4 ? a.X - 1.65f : 1;
                Assert.True(Math.Abs(edge) < 1e-4 && a.X > 1.44f, side + ": " + a);
                // Anywhere 0.15 m in, 0.06 m clear of the obstacle and the blind areas.
                Vector3 b = fd.GetSuperGemPos_Secondary();
                Assert.True(b.X > 1.455f && b.X < 1.6501f && Math.Abs(b.Z) < 1.2001f && !fd.IsInArea(b.X, b.Z, 0.06f, GameAreaType.BlindArea), b.ToString());
            }
        }

        [Fact]
        public void SavedFieldInfoLoadsBackEqual()
        {
            FieldDesigner fd = Scene.Field();
            InTemp(dir =>
            {
                Assert.True(fd.SaveFieldInfo(dir + "/a.FI"));
                FieldInfo back = ObjectXMLSerializer<FieldInfo>.Load(dir + "/a.FI");
                Assert.Equal(fd.field_info.TeleportRed[3], back.TeleportRed[3]);
                Assert.Equal(FieldMat.TrapOut, back.all_Boxs[6].fm);
                ObjectXMLSerializer<FieldInfo>.Save(back, dir + "/b.FI");
                Assert.Equal(File.ReadAllText(dir + "/a.FI"), File.ReadAllText(dir + "/b.FI"));
                Assert.False(fd.SaveFieldInfo(dir + "/missing/a.FI"));
                bool saved;
                Assert.Equal("Save Field info into File.", CloseFormDuring(fd.SaveFieldInfo, out saved));
                Assert.False(saved);
            });
        }

        [Fact]
        public void MeshHasOneBoxPerMaterialGroup()
        {
            FieldDesigner fd = Scene.Field();
            InTemp(dir =>
            {
                string[] walls = { "Wall", "Wall", "Wall", "Wall" };
                // An older, longer mesh file is replaced, not overwritten in place.
                foreach (string old in new[] { "SField.Obj", "SField3.Obj" })
                    File.WriteAllText(Path.Combine(dir, old), new string('#', 300000) + "\nOLDTAIL");
                fd.GenFieldObjFile(dir + "/");
                fd.GenFieldObjFileVirtual(dir + "/", 3, true);
                fd.GenFieldObjFileVirtual(dir + "/", 4, false);
                // Each file's frame boxes, then one per map box.
                foreach (var m in new[]
                {
                    ("SField.Obj", walls.Concat(walls).Concat(new[] { "LightBlue", "Blue", "LightRed", "Red" })),
                    ("SField3.Obj", walls),
                    ("SField4.Obj", walls.Select(w => "WhiteFrame")),
                })
                {
                    string[] lines = File.ReadAllLines(Path.Combine(dir, m.Item1));
                    Assert.DoesNotContain("OLDTAIL", lines);
                    string[] mats = lines.Where(l => l.StartsWith("usemtl ")).Select(l => l.Substring(7)).ToArray();
                    Assert.Equal(m.Item2.Concat(new[] { "Base" }).Concat(fd.field_info.all_Boxs.Select(b => b.fm.ToString())), mats);
                    // 8 vertices a box; the faces use all of them.
                    int v = lines.Count(l => l.StartsWith("v "));
                    Assert.Equal(8 * mats.Length, v);
                    Assert.Equal(v, lines.Where(l => l.StartsWith("f ")).SelectMany(l => l.Split(' ').Skip(1)).Max(f => int.Parse(f.Split('/')[0])));
                }
            });
        }

        [Fact]
        public void FieldEntityBuildsItsBoxesAndPicture()
        {
            FieldInfo fi = Scene.Field().field_info;
            var at = new Microsoft.Robotics.PhysicalModel.Vector3(0, 0, 0);
            THF wall = new THF(THF.FieldType.Wall, fi, at), yellow = new THF(THF.FieldType.YellowBoundary, fi, at), none = new THF(THF.FieldType.NoBoundary, fi, at);
            // Four walls or strips and the floor, then the map boxes (none on the yellow boundary).
            Assert.Equal(new[] { 17, 5, 17 }, new[] { wall, yellow, none }.Select(f => f.BoxShapes.Count));
            Assert.Equal(new[] { 0.14f, 0.1f, 0.01f }, new[] { wall.BoxShapes[0].BoxState.Dimensions.Y, yellow.BoxShapes[0].BoxState.Dimensions.X, none.BoxShapes[0].BoxState.Dimensions.X });
            Assert.Empty(wall.Children);
            // Map pixel to metres: 0.004 m a pixel from (300, 225), both axes flipped.
            var c = wall.ConvertTo3DPosition(100, 450);
            Assert.True(Math.Abs(c.X - 0.8f) < 1e-5 && c.Y == 0 && Math.Abs(c.Z + 0.9f) < 1e-5, c.ToString());
            InTemp(dir =>
            {
                fi.BackGroundPic = dir + "/missing.png";
                Assert.Empty(new THF(THF.FieldType.Wall, fi, at).Children);
                fi.BackGroundPic = Mask(dir, 720, 540, 0);
                Assert.Equal(fi.BackGroundPic, Assert.Single(new THF(THF.FieldType.Wall, fi, at).Children).State.Assets.DefaultTexture);
            });
        }

        static FieldObject Obj(FieldObjectType type, float x, float z, float w, float h) =>
            new FieldObject { ObjType = type, CX = x, CY = z, width = w, height = h };

        /// <summary>
        /// The example layout as the given type, with extra objects.
        /// </summary>
        static FieldDesigner Build(FieldType type, bool blindAreas, params FieldObject[] extra)
        {
            FieldLayout layout = Scene.Layout();
            layout.FieldType = type;
            layout.FieldObjects.AddRange(extra);
            FieldDesigner fd = new FieldDesigner();
            fd.LoadField2016(ref layout, blindAreas);
            return fd;
        }

        // Outside the 0.26 m square around an opponent robot.
        static bool Clear(Vector3 robot, float x, float z) => Math.Abs(x - robot.X) > 0.26f || Math.Abs(z - robot.Z) > 0.26f;

        static void InTemp(Action<string> body)
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "FieldTests" + Guid.NewGuid())).FullName;
            try
            {
                body(dir);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // A white PNG with a black square of the given side at pixel (0, 0).
        static string Mask(string dir, int w, int h, int square)
        {
            string file = Path.Combine(dir, w + "x" + square + ".png");
            using (Bitmap bmp = new Bitmap(w, h))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(System.Drawing.Color.White);
                    g.FillRectangle(Brushes.Black, 0, 0, square, square);
                }
                bmp.Save(file, ImageFormat.Png);
            }
            return file;
        }

        /// <summary>
        /// Runs call while a timer closes the form it opens (a message box or file dialog blocks
        /// under Xvfb); returns the form's message (Mono's MessageBoxForm) or title, null if none.
        /// </summary>
        static string CloseFormDuring(Func<bool> call, out bool result)
        {
            string seen = null;
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms)
                    {
                        var text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        seen = text != null ? (string)text.GetValue(f) : f.Text;
                        f.Close();
                        return;
                    }
                };
                timer.Start();
                result = call();
            }
            return seen;
        }
    }
}
