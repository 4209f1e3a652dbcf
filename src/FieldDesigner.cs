/*
 * Builds and queries a robot competition field from a layout. LoadField2016 turns each layout
 * object into drawable boxes, gems, and start, teleport and reset points inside field_info. It
 * also sorts area boxes into private lists, which GenerateMapInfo paints as bit flags into a grid
 * of 5 mm cells (_MapInfo). InitFieldMapInfo can add more flags from bitmaps, so it must run after
 * loading, because loading clears the grid. Point queries turn world X/Z into clamped grid cells
 * and test flags, and the reset and super-gem placement searches are built on these queries. The
 * GenFieldObjFile methods write walls, base and all_Boxs as box meshes into a Wavefront OBJ text
 * file.
 */
using System;
using System.Collections.Generic;
using CS.Base.Doc;
using CS.Rescue.Lib;

using Microsoft.Xna.Framework;
using System.Windows.Forms;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using System.Drawing.Imaging;
using System.Drawing;
using System.Globalization;

namespace CS.Rescue.Lib
{
    public class FieldDesigner
    
    {
        #region 属性和字段
        /// <summary>
        /// field_info holds everything LoadField2016 produces, and both the OBJ generators and
        /// SaveFieldInfo read it. It is created once and exposed only through this getter, so every
        /// caller works on the same instance.
        /// </summary>
        private FieldInfo _field_info = new FieldInfo();
        public FieldInfo field_info
        {
            get { return _field_info; }
        }

        private CS.Rescue.Map.FieldLayout _fieldLayout = new CS.Rescue.Map.FieldLayout();
        /// <summary>
        /// Unit thickness for flat layers. Special zones and swamps use one layer (0.8 mm); object
        /// boxes, traps, roads and blind-area borders use two (1.6 mm). Since all of them start
        /// from the base top, where two overlap the thicker box's top surface sits higher.
        /// </summary>
        float one_level_thick = 0.0008f;

        public Microsoft.Robotics.PhysicalModel.Vector3 Position = new Microsoft.Robotics.PhysicalModel.Vector3(0, 0, 0);
        public int ID = 0;

        /// <summary>
        /// Each list collects boxes of one area kind for GenerateMapInfo to paint into _MapInfo;
        /// they are separate from field_info.all_Boxs, which is what gets drawn. Walls and
        /// obstacles share _all_Obstacles, so they get the same flag.
        /// </summary>
        private List<BoxInfo> _all_Obstacles = new List<BoxInfo>();
        private List<BoxInfo> _all_SpecialZones = new List<BoxInfo>(); 
        private List<BoxInfo> _all_Traps = new List<BoxInfo>(); 
        private List<BoxInfo> _All_SwampLand = new List<BoxInfo>(); 
        private List<BoxInfo> _All_BlindArea = new List<BoxInfo>();
        private List<BoxInfo> _all_ObjectBoxs = new List<BoxInfo>();

        /// <summary>
        /// Field position info 用作检索物体位置属性
        /// </summary>
        int _center_offx = 361;
        int _center_offy = 271;

        /// <summary>
        /// Clamp bounds for grid lookups, set by LoadField2016 from the field size; until then all
        /// four are 0, so every lookup lands on cell (0, 0).
        /// </summary>
        int _MapMinX = 0;
        int _MapMaxX = 0;
        int _MapMinY = 0;
        int _MapMaxY = 0;
        /// <summary>
        /// One byte per cell at 200 cells per metre, indexed [x, z]; _center_offx/_center_offy
        /// (361, 271) is the cell of world origin, so a 3.6 x 2.7 m field covers about 720 x 540
        /// cells of the 722 x 542 array. Each byte holds GameAreaType values combined with OR, so a
        /// cell can carry several kinds.
        /// </summary>
        byte[,] _MapInfo = new byte[722, 542];
        #endregion

        #region 碰撞性检测
        /// <summary>
        /// Axis-aligned square test: a collision needs the candidate within 0.26 of the opponent on
        /// both X and Z. Candidate (0.3, 0) against an opponent at (0, 0.1) is 0.3 apart on X, so
        /// it returns false.
        /// </summary>
        private bool IsCollision(float rob_x, float rob_z, Vector3 rob_pos)
        {
            float dx = 0.26f;   //机器人最大闭合时长为250mm
            float dz = 0.26f;
            if (Math.Abs(rob_x - rob_pos.X) > dx) return false;
            if (Math.Abs(rob_z - rob_pos.Z) > dz) return false;
            return true;
        }
        /// <summary>
        /// True when (cx, cz) lies in the field shrunk by gap on every side. RectangleF.Contains
        /// includes the left/top edges and excludes the right/bottom ones, so for a 3.6 m field and
        /// gap 0.12, X must fall in [-1.68, 1.68).
        /// </summary>
        private bool InTheSpace(float cx, float cz, float gap)
        {
            System.Drawing.PointF cpt = new System.Drawing.PointF(cx, cz);
            float w = _field_info.Dimension.X / 2 - gap;
            float h = _field_info.Dimension.Y / 2 - gap;
            var rect = new System.Drawing.RectangleF(-w, -h, 2 * w, 2 * h);
            return rect.Contains(cpt);
        }
        /// <summary>
        /// Spiral-style search for a free spot near pos. n = 0 tests pos itself. After that, each
        /// block of 25 steps is a 5 x 5 pattern scaled by level = n/25 + 1, with row and col
        /// multipliers -2..2, centred on pos. Example: n = 26 gives level 2, row 0, col 1, so the
        /// offset is (-0.32, -0.16). When 6000 tries find no free spot in the start's zone status (a
        /// small zone an opponent robot fills), it searches again from pos for the other status.
        /// </summary>
        private Vector3 FindNearestPoint(Vector4 pos, List<Vector3> oppoRob_pos, bool bInBasin)
        {
            float newx , newz;
            int n = 0;
            float r = 0.12f;    //机器人半径 90mm, 预留30mm
            float gap = 0.08f;  //机器人移动距离 50mm，预留30mm
            while (true)
            {
                // After 6001 candidates the counter restarts and the required zone status flips,
                // so the search begins again at pos itself looking for a spot of the opposite
                // status, and it keeps alternating like this until a spot passes.
                if (n > 6000) { n = 0; bInBasin = !bInBasin; }
                int level = n / 25 + 1;
                int k = n % 25;
                int row = k / 5;
                int col = k % 5;
                newx = pos.X + level * (row - 2) * gap;
                newz = pos.Z + level * (col - 2) * gap;
                // Besides n = 0, entry k = 12 of each block (row 2, col 2) also gives a zero
                // offset, so pos is retested once per level.
                if (n == 0)
                {
                    newx = pos.X;
                    newz = pos.Z;
                }
                n++;
                if (!InTheSpace(newx, newz, r)) continue;
                // The candidate must match the start point's special-zone status, so a robot
                // inside the zone stays inside and one outside stays outside, while such a spot is free.
                bool bInBasinTemp = IsInSpecialZone(newx, newz);
                if (bInBasin != bInBasinTemp) 
                    continue;
                // Checks run in order: opponents, then obstacles (walls included), object boxes
                // and traps, each sampled around the candidate by IsInArea out to r. Swamp land
                // and blind areas are not checked.
                bool bok = true;
                if (bok)
                {
                    foreach (Vector3 pos3 in oppoRob_pos)
                        if (IsCollision(newx, newz, pos3))
                        {
                            bok = false;
                            break;
                        }
                }
                if (bok)
                {
                    // With r = 0.12, IsInArea samples cells up to about 24 cells (12 cm) from the
                    // candidate along axes and diagonals.
                    if (IsInArea(newx, newz, r, GameAreaType.Obstacle)) bok = false;
                }
                if (bok)
                {
                    if ( IsInArea(newx, newz, r, GameAreaType.ObjectBox)) bok = false;
                }
                if (bok)
                {
                    if (IsInArea(newx, newz, r, GameAreaType.Trap)) bok = false;
                }
                    if (bok) break;
                }
            // Y is fixed at 0.032 whatever pos.Y was.
            Vector3 Newpos = new Vector3(newx, 0.032f,  newz);     //手臂变直，高度0.032m

            return Newpos;

        }

        //为机器人reset，寻找最近的位置
        public Vector4 FindNearestResetPoint(Vector3 postion, Vector3 Rotation, List<Vector3> opporob_pos, bool bSamePlace)
        {
            // W carries the yaw from Rotation.Y, so that if a reset point is chosen below, its own
            // W (direction × 90) replaces it.
            Vector4 pos = new Vector4(postion.X, postion.Y, postion.Z, Rotation.Y);
            Vector4 tempPos = pos;
            // Zone status comes from the robot's current spot, not from the reset point chosen
            // below, so the search keeps the robot's own inside/outside status.
            bool bInBasin = IsInSpecialZone(pos.X, pos.Z);

            if (!bSamePlace)
            {
                // Picks the nearest reset point by squared X/Z distance; ties keep the earlier
                // point because the test is strict, and an empty ResetPt list leaves pos at the
                // robot's own position.
                var all_ptvector = field_info.ResetPt;
                float mindis = (float)Int32.MaxValue;
                foreach(Vector4 ptReset  in all_ptvector )
                {
                    float dis = (ptReset.X - pos.X) * (ptReset.X - pos.X) + (ptReset.Z - pos.Z) * (ptReset.Z - pos.Z);
                    if (dis < mindis)
                    {
                        mindis = dis;
                        tempPos = ptReset;
                    }
                }
                pos = tempPos;
            }            
           Vector3 newPos = FindNearestPoint(pos, opporob_pos, bInBasin);
            // The heading becomes the base heading plus a random whole number from -180 to 179
            // degrees, since Next(360) returns 0 to 359.
            Random rnd = new Random(DateTime.Now.Millisecond);
           Vector4 newPos4 = new Vector4( newPos,  pos.W + rnd.Next(360)-180);

           return newPos4;
        }
        /// <summary>
        /// Same idea as FindNearestPoint, but on a 3 x 3 pattern stepping by r (0.12) with level =
        /// n / 9 + 1. For example, n = 10 gives level 2, row 0, col 1 and offset (-0.24, 0). It
        /// checks only field edges, opponents and obstacles; zone status, object boxes and traps
        /// are not checked. After 6000 tries it returns the input unchanged instead of a point at
        /// height 0.032.
        /// </summary>
        public Vector3 FindNearestPoint_ForPlacing(Vector3 pos,  List<Vector3> oppoRob_pos)
        {
            float newx, newz;
            int n = 0;
            float r = 0.12f;    //机器人半径 90mm, 预留30mm
            // Any X above 100 is passed back untouched without searching.
            if (pos.X > 100) return pos;
            int tries = 0;
            while (true)
            {
                tries++;
                if(tries > 6000) return pos;
                int level = n / 9 + 1;
                int k = n % 9;
                int row = k / 3;
                int col = k % 3;
                newx = pos.X + level * (row - 1) * r;
                newz = pos.Z + level * (col - 1) * r;
                if (n == 0)
                {
                    newx = pos.X;
                    newz = pos.Z;
                }
                n++;
                // Entry k = 4 of each block (row 1, col 1) gives a zero offset, so pos is retested
                // once per level here too.
                if (!InTheSpace(newx, newz, r)) continue;
                bool bok = true;
                foreach (Vector3 pos3 in oppoRob_pos)
                    if (IsCollision(newx, newz, pos3))
                    {
                        bok = false;
                        break;
                    }
                if (bok)
                {
                    if (IsInArea(newx, newz, r, GameAreaType.Obstacle)) bok = false;
                }
                if (bok) break;
            }
            Vector3 Newpos = new Vector3(newx, 0.032f, newz);     //手臂变直，高度0.032m

            return Newpos;
        }
        #endregion

        #region 保存数据到文件
        /// <summary>
        /// Any exception from the serializer, such as an unwritable path, is swallowed and reported
        /// only as false.
        /// </summary>
        public bool SaveFieldInfo(string filename)
        {
            try
            {
                ObjectXMLSerializer<FieldInfo>.Save(_field_info, filename);
                return true;
            }
            catch { return false; }
        }

        public bool SaveFieldInfo()
        {
            // Returns false when the user cancels the dialog; otherwise the result comes from
            // SaveFieldInfo(filename).
            SaveFileDialog SaveFile = new SaveFileDialog();
            SaveFile.RestoreDirectory = true;
            SaveFile.FileName = "DFI";
            SaveFile.AddExtension = true;
            SaveFile.Filter = "Field Information|*.FI|ALL File|*.*";
            SaveFile.Title = "Save Field info into File.";
            if (SaveFile.ShowDialog() == DialogResult.OK)
                return SaveFieldInfo(SaveFile.FileName);
            else
                return false;
        }
        #endregion

        #region 创建单个物体
        #region 高度部分
        //功能：特殊区域(红蓝篮筐处)
        private BoxInfo AddSpecialZone(CS.Rescue.Map.FieldObject fob)
        {
            // Each builder returns what is drawn. For area kinds it also stores a box in a private
            // list so GenerateMapInfo can flag its cells; special zones and swamps use the same
            // box for both.
            float h = 1 * one_level_thick;
            float r = 0.3f;
            float g = 0.6f;
            float b = 0.9f;
            BoxInfo special = new BoxInfo(fob.CX, fob.CY, fob.width, fob.height, h, r, g, b);
            special.type = fob.ObjType;
            special.fm = FieldMat.SpecialZone;
            _all_SpecialZones.Add(special);
            return special;
        }
        //功能：盲区（图形问题）随机创立
        private void AddBlindArea()
        {
            // Three boxes get random centres with fixed sizes (0.2 x 0.6, 0.4 x 0.4, 0.6 x 0.2).
            // The first two have X in [-1.5, 1.485] and Z in [-0.5, 0.495]; the third has X in
            // [-1.1, 1.089] and Z in [-0.9, 0.891]. The blind boxes go only into _All_BlindArea
            // for the grid, not into all_Boxs.
            System.Random rnd = new System.Random(System.DateTime.Now.Millisecond);

            //create 3 blind areas with random shapes
            int x = rnd.Next(-100, 100);
            int y = rnd.Next(-100, 100);
           BoxInfo bi = new BoxInfo(x * 0.015f, y * 0.005f, 0.2f, 0.6f, 0.001f, 0, 0, 0);
            _All_BlindArea.Add(bi);
            x = rnd.Next(-100, 100);
            y = rnd.Next(-100, 100);
            bi = new BoxInfo(x * 0.015f, y * 0.005f, 0.4f, 0.4f, 0.001f, 0, 0, 0);
            _All_BlindArea.Add(bi);
            x = rnd.Next(-100, 100);
            y = rnd.Next(-100, 100);
            bi = new BoxInfo(x * 0.011f, y * 0.009f, 0.6f, 0.2f, 0.001f, 0, 0, 0);
            _All_BlindArea.Add(bi);

            // Every box in _All_BlindArea gets four 2 mm grey border strips in all_Boxs, including
            // boxes left from an earlier call, since the list is not cleared here. Strip centres
            // sit half a line outside each edge (rx, ry). Top and bottom strips are widened by 2 ×
            // lineWidth so they also cover the corners.
            foreach (BoxInfo biBlindArea in _All_BlindArea)
            {
                float lineWidth = 0.002f;
                float rx = biBlindArea.rect.Width / 2 + lineWidth / 2;
                float ry = biBlindArea.rect.Height / 2 + lineWidth / 2;
                bi = new BoxInfo(biBlindArea.cx, biBlindArea.cz + ry, biBlindArea.rect.Width + 2 * lineWidth
                                        , lineWidth, 2 * one_level_thick, 0.6f, 0.6f, 0.6f);
                field_info.all_Boxs.Add(bi);
                bi = new BoxInfo(biBlindArea.cx, biBlindArea.cz - ry, biBlindArea.rect.Width + 2 * lineWidth
                                        , lineWidth, 2 * one_level_thick, 0.6f, 0.6f, 0.6f);
                field_info.all_Boxs.Add(bi);
                bi = new BoxInfo(biBlindArea.cx + rx, biBlindArea.cz, lineWidth
                                        , biBlindArea.rect.Height, 2 * one_level_thick, 0.6f, 0.6f, 0.6f);
                field_info.all_Boxs.Add(bi);
                bi = new BoxInfo(biBlindArea.cx - rx, biBlindArea.cz, lineWidth
                                        , biBlindArea.rect.Height, 2 * one_level_thick, 0.6f, 0.6f, 0.6f);
                field_info.all_Boxs.Add(bi);

            }
        }
        private BoxInfo AddSwampLand(CS.Rescue.Map.FieldObject fob)
        {
            float h = 1 * one_level_thick;
            float r = 0.4f;
            float g = 0.4f;
            float b = 0.4f;

            BoxInfo swamp = new BoxInfo(fob.CX, fob.CY, fob.width, fob.height, h, r, g, b);
            swamp.type = fob.ObjType;
            swamp.fm = FieldMat.SwampLand;
            _All_SwampLand.Add(swamp);
            return swamp;
        }
        private BoxInfo AddWall(CS.Rescue.Map.FieldObject fob)
        {
            // Walls are 0.12 tall and go into the obstacle list, so every obstacle check also
            // avoids walls.
            float h = 0.12f;
            float r = 0.4f;
            float g = 0.5f;
            float b = 0.4f;
            BoxInfo wall = new BoxInfo(fob.CX, fob.CY, fob.width, fob.height, h, r, g, b);
            wall.type = fob.ObjType;
            wall.fm = FieldMat.Wall;
            _all_Obstacles.Add(wall);
            return wall;
        }
        private BoxInfo AddObstacle(CS.Rescue.Map.FieldObject fob)
        {
            float h = 0.12f;
            float r = 0.4f;
            float g = 0.8f;
            float b = 0.4f;
            BoxInfo Obst = new BoxInfo(fob.CX, fob.CY, fob.width, fob.height, h, r, g, b);
            Obst.type = fob.ObjType;
            Obst.fm = FieldMat.Obstacle;
            _all_Obstacles.Add(Obst);
            return Obst;
        }
        #endregion
        #region 区域大小部分
        private  List<BoxInfo> AddObjectBox(CS.Rescue.Map.FieldObject fob)
        {
            // Builds two boxes from the same rectangle. The returned one carries the ObjectBox
            // material for drawing; the one kept in _all_ObjectBoxs carries the layout type for
            // grid painting.
            float th = 2 * one_level_thick;
            float r = 1.2f;
            float g = 0.6f;
            float b = 0f;
            List<BoxInfo> all_boxs = new List<BoxInfo>();
            //物体世界盒图形显示
            BoxInfo objectbox1 = new BoxInfo(fob.CX, fob.CY, fob.width, fob.height, th, r, g, b);
            objectbox1.fm = FieldMat.ObjectBox;  
            all_boxs.Add(objectbox1);   //物体盒子图案叠加
            BoxInfo objectbox = new BoxInfo(fob.CX, fob.CY, fob.width , fob.height , th, r, g, b);
            objectbox.type = fob.ObjType;
            _all_ObjectBoxs.Add(objectbox);
            return all_boxs;
        }
        private List<BoxInfo> AddTrap(CS.Rescue.Map.FieldObject fob)
        {
            float th = 2 * one_level_thick;
            float r1 = 0;
            float g1 = 0;
            float b1 = 1.8f;
            float r2 = 1.2f;
            float g2 = 1.2f;
            float b2 = 0;
            List<BoxInfo> boxs = new List<BoxInfo>(); 
            // Splits the trap into a 3 x 3 grid of equal cells. The centre cell is TrapIn, the
            // cells above and below are TrapOut, and the left and right columns are single TrapOut
            // boxes three cells tall. For a 0.9 x 0.9 trap each cell is 0.3, and the left column's
            // centre is CX - 0.3.
            float trap_width = fob.width / 3;     //300
            float trap_height = fob.height / 3;   //300
            BoxInfo temp = new BoxInfo(fob.CX, fob.CY, trap_width, trap_height, th, r1, g1, b1);
            temp.fm = FieldMat.TrapIn;
            boxs.Add(temp);    //创建
            temp = new BoxInfo (fob.CX , fob.CY - trap_height , trap_width , trap_height
                ,th, r2, g2, b2);
            temp.fm = FieldMat.TrapOut;
            boxs.Add(temp);
             temp = new BoxInfo(fob.CX, fob.CY + trap_height, trap_width , trap_height
                 , th, r2, g2, b2);
            temp.fm = FieldMat.TrapOut;
             boxs.Add(temp);
            temp = new BoxInfo(fob.CX - trap_width, fob.CY, trap_width, trap_height * 3
                 , th, r2, g2, b2);
            temp.fm = FieldMat.TrapOut;
            boxs.Add(temp);
            temp = new BoxInfo(fob.CX + trap_width, fob.CY, trap_width, trap_height * 3
                 , th, r2, g2, b2);
            temp.fm = FieldMat.TrapOut;
            boxs.Add(temp);
            // Only the centre cell is stored in _all_Traps, so only that cell is flagged Trap in
            // the grid; the outer ring is drawn but not flagged.
            temp = new BoxInfo(fob.CX, fob.CY, trap_width , trap_height, th, r1, g1, b1);
            temp.type = fob.ObjType;
            _all_Traps.Add(temp);
            return boxs;
        }
        private BoxInfo AddRoad(CS.Rescue.Map.FieldObject fob)
        {
            // Roads are only drawn. No private list keeps them, so no grid query sees them.
            float th = 2 * one_level_thick;
            float r = 0.8f;
            float g = 0.2f;
            float b = 0.4f;
            BoxInfo road = new BoxInfo(fob.CX, fob.CY, fob.width, fob.height, th, r, g, b);
            road.type = fob.ObjType;
            road.fm = FieldMat.Road;
            return road;
        }
        #endregion

        #region 地面部分
        private GemInfo AddGem(CS.Rescue.Map.FieldObject fob)
        {
            // Score depends on colour: black 20, blue (Cyan) 15, red 10. Any other type leaves
            // GemInfo's defaults.
            GemInfo gem = new GemInfo();
            gem.x = fob.CX;
            gem.z = fob.CY;
            if (fob.ObjType == CS.Rescue.Map.FieldObjectType.GEM_BLACK)
            {
                gem.type = GemType.Black;
                gem.score = 20;
            }
            else if (fob.ObjType == CS.Rescue.Map.FieldObjectType.GEM_BLUE)
            {
                gem.type = GemType.Cyan;
                gem.score = 15;
            }
            else if (fob.ObjType == CS.Rescue.Map.FieldObjectType.GEM_RED)
            {
                gem.type = GemType.Red;
                gem.score = 10;
            }
            return gem;
        }
        private void AddResetPoint16(CS.Rescue.Map.FieldObject fob)
        {
            // W is the Direction's enum value times 90, a heading in degrees; reset points sit at
            // Y 0.16.
            Vector4 pt = new Vector4(fob.CX, 0.16f, fob.CY, ((int)fob.Direction) * 90);
            field_info.ResetPt.Add(pt);
        }
        private void AddRobot16(CS.Rescue.Map.FieldObject fob)
        {
            // A robot marker sets both the team start point and slot 0 of its teleport array, so
            // right after loading slot 0 matches the start point; slots 1 to 3 come from
            // AddTeleport16.
            Vector4 pt = new Vector4(fob.CX, 0, fob.CY, ((int)fob.Direction) * 90);
            if (fob.ObjType == CS.Rescue.Map.FieldObjectType.BLUE_ROBOT)
            {
                field_info.StartPoint_BlueA = pt;
                field_info.TeleportBlue[0] = pt;
            }
            else if (fob.ObjType == Map.FieldObjectType.RED_ROBOT)
            {
                field_info.StartPoint_RedA = pt;
                field_info.TeleportRed[0] = pt;
            }
        }
        private void AddTeleport16(CS.Rescue.Map.FieldObject fob)
        {
            Vector4 pt = new Vector4(fob.CX, 0.16f, fob.CY, ((int)fob.Direction) * 90);
            //Teleport[0,1,2,3]
            if (fob.ObjType == CS.Rescue.Map.FieldObjectType.BLUE_TELEPORT1)
                field_info.TeleportBlue[1] = pt;
            else if (fob.ObjType == CS.Rescue.Map.FieldObjectType.BLUE_TELEPORT2)
                field_info.TeleportBlue[2] = pt;
            else if (fob.ObjType == Map.FieldObjectType.BLUE_TELEPORT3)
                field_info.TeleportBlue[3] = pt;
            else if (fob.ObjType == Map.FieldObjectType.RED_TELEPORT1)
                field_info.TeleportRed[1] = pt;
            else if (fob.ObjType == Map.FieldObjectType.RED_TELEPORT2)
                field_info.TeleportRed[2] = pt;
            else if (fob.ObjType == Map.FieldObjectType.RED_TELEPORT3)
                field_info.TeleportRed[3] = pt;
        }
        #endregion
        #endregion

        #region 寻找矩形点相应 MAP 上有效地址
        /// <summary>
        /// Converts the box rectangle to cells at 200 per metre from the origin cell, truncating
        /// the corner and rounding width and height. For example, rect X = -0.5 with width 0.3
        /// gives x = 261 and w = 60, covering cells 261 to 320. Flags are ORed, so overlapping
        /// kinds keep each other's bits.
        /// </summary>
        private void AddBox_toMapInfo(BoxInfo bi, byte type)
        {
            int x = (int)(bi.rect.X * 200 + _center_offx);
            int y = (int)(bi.rect.Y * 200 + _center_offy);
            int w = (int)(bi.rect.Width * 200 + 0.5);      //800/4
            int h = (int)(bi.rect.Height * 200 + 0.5);     //600/4
            for (int i = 0; i < w; i++)
                for (int j = 0; j < h; j++)
                    _MapInfo[x + i, y + j] = (byte)(_MapInfo[x + i, y + j] | type);
        }
        private void GenerateMapInfo()
        {
            // Each private list is painted with its own flag; the order does not change the result
            // since painting only ORs bits.
            foreach (BoxInfo bi in _all_Obstacles)
            {
                AddBox_toMapInfo(bi, (byte)GameAreaType.Obstacle);
            }
            foreach (BoxInfo bi in _all_ObjectBoxs)
            {
                AddBox_toMapInfo(bi, (byte)GameAreaType.ObjectBox); 
            } 
            foreach (BoxInfo bi in _All_SwampLand)
            {
                AddBox_toMapInfo(bi, (byte)GameAreaType.SwampLand);
            }
            foreach (BoxInfo bi in _all_Traps)
            {
                AddBox_toMapInfo(bi, (byte)GameAreaType.Trap);
            }
            foreach (BoxInfo bi in _All_BlindArea)
            {
                AddBox_toMapInfo(bi, (byte)GameAreaType.BlindArea);
            }
            foreach (BoxInfo bi in _all_SpecialZones)
            {
                AddBox_toMapInfo(bi, (byte)GameAreaType.SpecialZone);
            }
        }
        #endregion
        public void LoadField2016(ref CS.Rescue.Map.FieldLayout fl, bool bBlindArea)
        {
            try
            {
                // Opaque fields are 2.4 x 1.8 and all others 3.6 x 2.7. The size must be set
                // before the grid bounds below and before any bitmap or OBJ step that reads
                // Dimension.
                field_info.type = fl.FieldType;
               
                if (field_info.type == Map.FieldType.Opaque )
                {
                    field_info.Dimension.X = 2.4f;
                    field_info.Dimension.Y = 1.8f;
                }
                else
                {
                    field_info.Dimension.X = 3.6f;
                    field_info.Dimension.Y = 2.7f;
                }


                // Types without a case are skipped. The builders only append to field_info and the
                // private lists, so loading twice keeps the first layout's boxes and points as
                // well.
                foreach (CS.Rescue.Map.FieldObject fob in fl.FieldObjects)
                {
                    switch (fob.ObjType)
                    {
                        case CS.Rescue.Map.FieldObjectType.BALL_100:
                            field_info.all_Boxs.AddRange(AddObjectBox(fob));
                            break;
                        case CS.Rescue.Map.FieldObjectType.GEM_RED:
                        case CS.Rescue.Map.FieldObjectType.GEM_BLUE:
                        case CS.Rescue.Map.FieldObjectType.GEM_BLACK:
                            field_info.all_gem.Add(AddGem(fob));
                            break;
                        case CS.Rescue.Map.FieldObjectType.STONE_LONG_CHESSBOARD:
                            field_info.all_Boxs.Add(AddObstacle(fob));
                            break;
                        case CS.Rescue.Map.FieldObjectType.RESET_POINT:
                            AddResetPoint16(fob);
                            break;
                        case CS.Rescue.Map.FieldObjectType.ROAD:
                            field_info.all_Boxs.Add(AddRoad(fob));
                            break;
                        case CS.Rescue.Map.FieldObjectType.BLUE_ROBOT:
                        case CS.Rescue.Map.FieldObjectType.RED_ROBOT:
                            AddRobot16(fob);
                            break;
                        case CS.Rescue.Map.FieldObjectType.RED_TELEPORT1:
                        case CS.Rescue.Map.FieldObjectType.RED_TELEPORT2:
                        case CS.Rescue.Map.FieldObjectType.RED_TELEPORT3:
                        case CS.Rescue.Map.FieldObjectType.BLUE_TELEPORT1:
                        case CS.Rescue.Map.FieldObjectType.BLUE_TELEPORT2:
                        case CS.Rescue.Map.FieldObjectType.BLUE_TELEPORT3:
                            AddTeleport16(fob);
                            break;
                        case CS.Rescue.Map.FieldObjectType.ROAD_SPECIAL_BLUE:
                            field_info.all_Boxs.Add(AddSpecialZone(fob));
                            break;
                        case CS.Rescue.Map.FieldObjectType.SWAMP_LAND:
                            field_info.all_Boxs.Add(AddSwampLand(fob));
                            break;
                        case CS.Rescue.Map.FieldObjectType.TRAP:
                            field_info.all_Boxs.AddRange(AddTrap(fob));
                            break;
                        case CS.Rescue.Map.FieldObjectType.WALL:
                            field_info.all_Boxs.Add(AddWall(fob));
                            break;
                    }
                }


                // The grid is cleared after the object loop and before painting, which drops any
                // flags InitFieldMapInfo added earlier; call that afterwards.
                for (int i = 0; i < _MapInfo.GetLength(0); i++)
                    for (int j = 0; j < _MapInfo.GetLength(1); j++)
                        _MapInfo[i, j] = 0;
                // Bounds span half the field size in cells on each side: X 2..721 and Y 2..541 for
                // 3.6 x 2.7, and X 122..601 and Y 92..451 for 2.4 x 1.8. The +0.1 lifts a float
                // product such as 239.99998 to 240 before truncation.
                _MapMinX = _center_offx - (int)(field_info.Dimension.X * 100 + 0.1) + 1;
                _MapMaxX = _center_offx + (int)(field_info.Dimension.X * 100 + 0.1);
                _MapMinY = _center_offy - (int)(field_info.Dimension.Y * 100 + 0.1) + 1;
                _MapMaxY  = _center_offy + (int)(field_info.Dimension.Y * 100 + 0.1);
                // Blind areas are added only for Transparent fields when requested, and they must
                // exist before GenerateMapInfo so their cells get flagged.
                if( field_info.type == CS.Rescue.Map.FieldType.Transparent  & bBlindArea )
                     AddBlindArea();
                GenerateMapInfo();
            }
            catch (Exception e)
            {
                // Any failure shows a message box and returns normally, keeping whatever was
                // loaded up to that point.
                MessageBox.Show("Failed to load the competition field\r\n" + e.Message);
            }
        }
        
        /// <summary>
        /// A Bitmap built from a path keeps the file open. Copying it and disposing the file-backed
        /// one releases that lock.
        /// </summary>
        private Bitmap LoadBitmapUnlocked(string file_name)
        {
            using (Bitmap tmap = new Bitmap(file_name))
            {
                return new Bitmap(tmap );
            }
        }

        public void AddMapInfoByFile(string TBFile,GameAreaType type)
        {
            using Bitmap bmp = LoadBitmapUnlocked(TBFile);
            // The image must be exactly 200 pixels per metre of field: 720 x 540 for 3.6 x 2.7,
            // and 480 x 360 for 2.4 x 1.8.
            int w = (int)(field_info.Dimension.X * 200 + 0.1);
            int h = (int)(field_info.Dimension.Y * 200 + 0.1);
            if ((bmp.Height != h) || (bmp.Width != w))
                throw new Exception("Field dimemsion is not correct!");
            BitmapData data = bmp.LockBits(
                                new System.Drawing.Rectangle( 0, 0, bmp.Width, bmp.Height ),
                                System.Drawing.Imaging.ImageLockMode.ReadOnly, bmp.PixelFormat );
            // Any format other than 24 bpp is read as 4 bytes per pixel, and only the first byte
            // of each pixel is tested (blue, in GDI+'s BGR byte order).
            int bytesPerPixel = ( bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb ) ? 3 : 4;
            unsafe  //地图上扫描
            {   
                byte* _src = (byte*)data.Scan0.ToPointer();
                int srcIndex = 0;
                // The image is mirrored on both axes: pixel (x, y) lands on cell (offx - x, offy -
                // y). On a 3.6 m field offx = 720, so pixel column 0 maps to cell 720 and column
                // 719 to cell 1.
                int offx = _center_offx + w / 2 - 1;   
                int offy = _center_offy + h / 2 - 1;
                int xx = 0, yy = 0;
                // Rows are read back to back, advancing srcIndex only by pixel size; row lengths
                // here (720 or 480 pixels at 3 or 4 bytes) are multiples of four bytes.
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        // A first byte below 128 adds the flag to that cell; lighter pixels leave
                        // the cell as it is.
                        if (_src[srcIndex] < 128)
                        {
                            xx = offx - x;
                            yy = offy - y;
                           _MapInfo[xx, yy] = (byte)(_MapInfo[xx, yy] | (byte)type);        //添加类型
                        }
                        srcIndex += bytesPerPixel;
                    }
                }
            }
            bmp.UnlockBits(data);
        }

        /// <summary>
        /// Layers are added in a fixed order. If one file fails, the layers before it stay in the
        /// grid, a message box shows the error, and the method returns false.
        /// </summary>
        public bool InitFieldMapInfo(string ObjectBoxPic, string TrapPic, string SpecialZonePic, string SwampLandPic, string ObstaclePic)
        {      //初始化，并读取地图文件
            try
            {
                AddMapInfoByFile(ObjectBoxPic, GameAreaType.ObjectBox);
                AddMapInfoByFile(TrapPic, GameAreaType.Trap);
                AddMapInfoByFile(SpecialZonePic, GameAreaType.SpecialZone);
                AddMapInfoByFile(SwampLandPic, GameAreaType.SwampLand);       //添加类型
                AddMapInfoByFile(ObstaclePic, GameAreaType.Obstacle);
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return false;
            }
        }

        public bool IsInSpecialZone(float cx,float cy)
        {
          //  获取相应坐标点
            System.Drawing.Point pt = GetMapXY(cx, cy);
            // Single-cell test at the clamped cell, so a point outside the field reads the nearest
            // edge cell.
            return (_MapInfo[pt.X, pt.Y] & ((int)GameAreaType.SpecialZone)) > 0;    //返回布尔值，取出某个区域是否满足
        }
        public bool IsInSwampLand(float cx, float cy)
        {
            System.Drawing.Point pt = GetMapXY(cx, cy);
            return (_MapInfo[pt.X, pt.Y] & ((int)GameAreaType.SwampLand)) > 0;
        }
        public bool IsInBlindArea(float cx, float cy)
        {
            System.Drawing.Point pt = GetMapXY(cx, cy);
            return (_MapInfo[pt.X, pt.Y] & ((int)GameAreaType.BlindArea)) > 0;
        }
        public CS.Rescue.Map.FieldObjectType IsInObjectBox(float cx, float cy)
        {
            System.Drawing.Point pt = GetMapXY(cx, cy);
            // Any ObjectBox flag is reported as BALL_100, the only layout type LoadField2016 turns
            // into object boxes.
            bool bObjectBox = (_MapInfo[pt.X, pt.Y] & ((int)GameAreaType.ObjectBox)) > 0;
            if (bObjectBox) return CS.Rescue.Map.FieldObjectType.BALL_100;
            else
                return CS.Rescue.Map.FieldObjectType.None;
        }

        private System.Drawing.Point GetMapXY(float cx, float cy)
        {
            // World to cell: cx × 200 plus the origin cell plus 0.1, then truncated. For example,
            // cx = 0.5 gives 461 and cx = -0.5 gives 261.
            int x = (int)(cx * 200 + _center_offx + 0.1);    
            int y = (int)(cy * 200 + _center_offy + 0.1);  
            return getMapPt(x, y);
        }

        private System.Drawing.Point getMapPt(int cx, int cy)
        {
            // Clamps to the bounds set by LoadField2016, which lie inside the array for both field
            // sizes.
            cx = (cx > _MapMaxX) ? _MapMaxX : cx;
            cx = (cx < _MapMinX) ? _MapMinX : cx;
            cy = (cy > _MapMaxY) ? _MapMaxY : cy;
            cy = (cy < _MapMinY) ? _MapMinY : cy;
            return new System.Drawing.Point(cx, cy);
        }
        public byte GetPointType(float cx, float cy)
        {
            // Returns the whole flag byte so a caller can test several area kinds with one lookup.
            System.Drawing.Point pt = GetMapXY(cx, cy);
            return _MapInfo[pt.X, pt.Y];
        }
        /// <summary>
        /// Samples the centre cell, then for each ring offset 3, 6, 9, ... up to the gap in cells
        /// plus 2, four axis points and four diagonal points at offset × 0.717. Gap 0.12 (about 24
        /// cells) gives rings 3 to 24, or 65 points; gap 0.06 gives 33 and gap 0.04 gives 25.
        /// Points past the edge are clamped, so one cell may appear more than once.
        /// </summary>
        private List<System.Drawing.Point> GetMapPts(float cx, float cy, float gap)
        {
            System.Drawing.Point pt = GetMapXY(cx, cy);
            // gap is reused to hold the cell count, truncated to a whole number.
            gap = (int)(gap * 200 );
            List<System.Drawing.Point> lst = new List<System.Drawing.Point>();
            lst.Add(pt);
            for (int offset = 3; offset <= gap + 2; offset += 3)
            {
                lst.Add(getMapPt(pt.X + offset, pt.Y));
                lst.Add(getMapPt(pt.X - offset, pt.Y));
                lst.Add(getMapPt(pt.X, pt.Y + offset));
                lst.Add(getMapPt(pt.X, pt.Y - offset));
                int diag_offset = (int)(offset * 0.717);
                lst.Add(getMapPt(pt.X + diag_offset, pt.Y + diag_offset));
                lst.Add(getMapPt(pt.X - diag_offset, pt.Y + diag_offset));
                lst.Add(getMapPt(pt.X + diag_offset, pt.Y - diag_offset));
                lst.Add(getMapPt(pt.X - diag_offset, pt.Y - diag_offset));
            }
            return lst;
        }
        public bool IsInTrap(float cx, float cy)
        {
            System.Drawing.Point pt = GetMapXY(cx, cy);
            return (_MapInfo[pt.X, pt.Y] & ((int)GameAreaType.Trap)) > 0;
        }

        /// <summary>
        /// 判断是否在区域外(无Frame)
        /// </summary>
        public bool IsOutField_NoFrame(float cx, float cy)
        {
            // A point counts as out once it passes the edge by more than 1 cm: on a 3.6 x 2.7
            // field, |x| > 1.81 or |y| > 1.36.
            float half_Width = _field_info.Dimension.X / 2 + 0.01f;
            float half_Height = _field_info.Dimension.Y / 2 + 0.01f;
            if (Math.Abs(cx) > half_Width) return true;
            if (Math.Abs(cy) > half_Height) return true;
            return false;
        }
        public bool IsOutField_WithFrame(float cx, float cy)
        {
            // Same test with an 11 cm margin, e.g. |x| > 1.91 on a 3.6 m field.
            float half_Width = _field_info.Dimension.X / 2 + 0.11f;
            float half_Height = _field_info.Dimension.Y / 2 + 0.11f;
            if (Math.Abs(cx) > half_Width) return true;
            if (Math.Abs(cy) > half_Height) return true;
            return false;
        }

        public bool IsInArea(float cx, float cy, float Gap, GameAreaType type)
        {
            // True as soon as any sampled cell carries the flag. With a gap near zero only the
            // centre cell is tested.
            List<System.Drawing.Point> pts = GetMapPts(cx, cy, Gap);
            foreach (System.Drawing.Point pt in pts)
            { 
                if ((_MapInfo[pt.X , pt.Y] & ((int)type)) > 0)
                    return true;
            }
            return false;
        }
        #region 生成三维场地
        void WriteBoxVertex(ref string vertexs, Microsoft.Robotics.PhysicalModel.Vector3 center, Microsoft.Robotics.PhysicalModel.Vector3 dimension)
        {
            // Appends the box's 8 corners as OBJ "v" lines: the bottom four (Y - dy) first, then
            // the top four, each group in X/Z sign order (+,-), (+,+), (-,+), (-,-). The invariant
            // culture keeps '.' as the decimal separator whatever the system locale.
            float dx = dimension.X / 2;
            float dy = dimension.Y / 2;
            float dz = dimension.Z / 2;
            vertexs += "v " + (center.X + dx).ToString(CultureInfo.InvariantCulture) + " " + (center.Y - dy).ToString(CultureInfo.InvariantCulture) + " " + (center.Z - dz).ToString(CultureInfo.InvariantCulture) + "\r\n";
            vertexs += "v " + (center.X + dx).ToString(CultureInfo.InvariantCulture) + " " + (center.Y - dy).ToString(CultureInfo.InvariantCulture) + " " + (center.Z + dz).ToString(CultureInfo.InvariantCulture) + "\r\n";
            vertexs += "v " + (center.X - dx).ToString(CultureInfo.InvariantCulture) + " " + (center.Y - dy).ToString(CultureInfo.InvariantCulture) + " " + (center.Z + dz).ToString(CultureInfo.InvariantCulture) + "\r\n";
            vertexs += "v " + (center.X - dx).ToString(CultureInfo.InvariantCulture) + " " + (center.Y - dy).ToString(CultureInfo.InvariantCulture) + " " + (center.Z - dz).ToString(CultureInfo.InvariantCulture) + "\r\n";
            vertexs += "v " + (center.X + dx).ToString(CultureInfo.InvariantCulture) + " " + (center.Y + dy).ToString(CultureInfo.InvariantCulture) + " " + (center.Z - dz).ToString(CultureInfo.InvariantCulture) + "\r\n";
            vertexs += "v " + (center.X + dx).ToString(CultureInfo.InvariantCulture) + " " + (center.Y + dy).ToString(CultureInfo.InvariantCulture) + " " + (center.Z + dz).ToString(CultureInfo.InvariantCulture) + "\r\n";
            vertexs += "v " + (center.X - dx).ToString(CultureInfo.InvariantCulture) + " " + (center.Y + dy).ToString(CultureInfo.InvariantCulture) + " " + (center.Z + dz).ToString(CultureInfo.InvariantCulture) + "\r\n";
            vertexs += "v " + (center.X - dx).ToString(CultureInfo.InvariantCulture) + " " + (center.Y + dy).ToString(CultureInfo.InvariantCulture) + " " + (center.Z - dz).ToString(CultureInfo.InvariantCulture) + "\r\n";
        }
        string WriteFaces(ref int face_id, FieldMat fm)
        {
            // face_id counts the vertices written so far, so this box's corners are OBJ indices
            // face_id + 1 to face_id + 8, since OBJ counts from 1. Call this once right after each
            // WriteBoxVertex. Each box becomes group Cube_n, where n = face_id / 8 is its index,
            // uses the material named by fm, and gets 12 triangles in v//vn form.
            string faces = "";
            int n = face_id / 8;
            faces += "g Cube_" + n + "\r\n";
            faces += "usemtl " + fm.ToString() + "\r\n";
            faces += "s off " + "\r\n";

            // Normal indices point to the six "vn" lines written later: 1 bottom, 2 top, 3 +X, 4
            // +Z, 5 -X, 6 -Z. Corners 1 to 4 form the bottom face and 5 to 8 the top.
            faces += "f " + (face_id + 1).ToString() + "//" + 1 + " " + (face_id + 2).ToString() + "//" + 1 + " " + (face_id + 3).ToString() + "//" + 1 + "\r\n";
            faces += "f " + (face_id + 1).ToString() + "//" + 1 + " " + (face_id + 3).ToString() + "//" + 1 + " " + (face_id + 4).ToString() + "//" + 1 + "\r\n";

            faces += "f " + (face_id + 5).ToString() + "//" + 2 + " " + (face_id + 8).ToString() + "//" + 2 + " " + (face_id + 7).ToString() + "//" + 2 + "\r\n";
            faces += "f " + (face_id + 5).ToString() + "//" + 2 + " " + (face_id + 7).ToString() + "//" + 2 + " " + (face_id + 6).ToString() + "//" + 2 + "\r\n";

            faces += "f " + (face_id + 1).ToString() + "//" + 3 + " " + (face_id + 5).ToString() + "//" + 3 + " " + (face_id + 6).ToString() + "//" + 3 + "\r\n";
            faces += "f " + (face_id + 1).ToString() + "//" + 3 + " " + (face_id + 6).ToString() + "//" + 3 + " " + (face_id + 2).ToString() + "//" + 3 + "\r\n";

            faces += "f " + (face_id + 2).ToString() + "//" + 4 + " " + (face_id + 6).ToString() + "//" + 4 + " " + (face_id + 7).ToString() + "//" + 4 + "\r\n";
            faces += "f " + (face_id + 2).ToString() + "//" + 4 + " " + (face_id + 7).ToString() + "//" + 4 + " " + (face_id + 3).ToString() + "//" + 4 + "\r\n";

            faces += "f " + (face_id + 3).ToString() + "//" + 5 + " " + (face_id + 7).ToString() + "//" + 5 + " " + (face_id + 8).ToString() + "//" + 5 + "\r\n";
            faces += "f " + (face_id + 3).ToString() + "//" + 5 + " " + (face_id + 8).ToString() + "//" + 5 + " " + (face_id + 4).ToString() + "//" + 5 + "\r\n";

            faces += "f " + (face_id + 5).ToString() + "//" + 6 + " " + (face_id + 1).ToString() + "//" + 6 + " " + (face_id + 4).ToString() + "//" + 6 + "\r\n";
            faces += "f " + (face_id + 5).ToString() + "//" + 6 + " " + (face_id + 4).ToString() + "//" + 6 + " " + (face_id + 8).ToString() + "//" + 6 + "\r\n";

            // Advancing by 8 places the next box's indices after this box's corners.
            face_id += 8;
            faces += "\r\n";
            return faces;
        }
        public void GenFieldObjFile(string Rescue_Directorty)
        {
            ////在Rescue_Directorty下新建一个SField.Obj物体文件
            if (File.Exists(Rescue_Directorty + "SField.bos")) File.Delete(Rescue_Directorty + "SField.bos");
            // Rescue_Directorty is joined by plain concatenation, so it must end with a path
            // separator. All three files sharing the SField name are removed before writing.
            if (File.Exists(Rescue_Directorty + "SField.Obj")) File.Delete(Rescue_Directorty + "SField.Obj");
            if (File.Exists(Rescue_Directorty + "SField.Obj.triangle.physics.2.7.bin")) File.Delete(Rescue_Directorty + "SField.Obj.triangle.physics.2.7.bin");
            // OpenOrCreate does not truncate, and the delete above keeps an older, longer file
            // from leaving a tail.
            FileStream fs = new FileStream(Rescue_Directorty + "SField.Obj", FileMode.OpenOrCreate);
            TextWriter writer = new StreamWriter(fs);  //实例化一个StreamWriter
            //写入场地信息
            float wall_thick = 0.02f;
            float x = field_info.Dimension.X;
            float z = field_info.Dimension.Y;
            float h = 0.14f;
            // The base is 0.02 thick, spanning Y 0 to 0.02; walls 0.14 tall are centred at Y 0.08,
            // so they span 0.01 to 0.15.
            float wall_h = h / 2 + wall_thick / 2;
            Microsoft.Robotics.PhysicalModel.Vector3 sB = new Microsoft.Robotics.PhysicalModel.Vector3(wall_thick * 2, wall_thick * 2, wall_thick * 2);
            Microsoft.Robotics.PhysicalModel.Vector3 sBase = new Microsoft.Robotics.PhysicalModel.Vector3(x, wall_thick, z);
            Microsoft.Robotics.PhysicalModel.Vector3 sWall_x = new Microsoft.Robotics.PhysicalModel.Vector3(x, h, wall_thick);     //宽，高，长
            Microsoft.Robotics.PhysicalModel.Vector3 s_half_Wall_x = new Microsoft.Robotics.PhysicalModel.Vector3(x / 2, h, wall_thick);
            Microsoft.Robotics.PhysicalModel.Vector3 sWall_z = new Microsoft.Robotics.PhysicalModel.Vector3(wall_thick, h, z);
            Microsoft.Robotics.PhysicalModel.Vector3 s_half_Wall_z = new Microsoft.Robotics.PhysicalModel.Vector3(wall_thick, h, z / 2);
            string vertexs = "";
            string faces = "";
            int face_id = 0;
            //left - right
            WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(x / 2 - wall_thick / 2, wall_h, 0), sWall_z);
            faces += WriteFaces(ref face_id, FieldMat.Wall);
            // left  ( --)
            WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(x / 4 - wall_thick / 2, wall_h, 0), s_half_Wall_z);
            faces += WriteFaces(ref face_id, FieldMat.Wall);
            WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(-x / 2 + wall_thick / 2, wall_h, 0), sWall_z);
            faces += WriteFaces(ref face_id, FieldMat.Wall);
            WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(-x / 4 + wall_thick / 2, wall_h, 0), s_half_Wall_z);
            faces += WriteFaces(ref face_id, FieldMat.Wall);
            // up - down   
            WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(0, wall_h, z / 2 - wall_thick / 2), sWall_x);
            faces += WriteFaces(ref face_id, FieldMat.Wall);
            // up  ( --)
            WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(0, wall_h, z / 4 - wall_thick / 2), s_half_Wall_x);
            faces += WriteFaces(ref face_id, FieldMat.Wall);
            WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(0, wall_h, -z / 2 + wall_thick / 2), sWall_x);
            faces += WriteFaces(ref face_id, FieldMat.Wall);
            WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(0, wall_h, -z / 4 + wall_thick / 2), s_half_Wall_x);
            faces += WriteFaces(ref face_id, FieldMat.Wall);

            //监狱
            WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(x / 4 - wall_thick / 2, wall_h + h / 2, z / 4 - wall_thick / 2), sB);
            faces += WriteFaces(ref face_id, FieldMat.LightBlue);
            WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(x / 4 - wall_thick / 2, wall_h + h / 2, -z / 4 + wall_thick / 2), sB);
            faces += WriteFaces(ref face_id, FieldMat.Blue);
            WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(-x / 4 + wall_thick / 2, wall_h + h / 2, z / 4 - wall_thick / 2), sB);
            faces += WriteFaces(ref face_id, FieldMat.LightRed);
            WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(-x / 4 + wall_thick / 2, wall_h + h / 2, -z / 4 + wall_thick / 2), sB);
            faces += WriteFaces(ref face_id, FieldMat.Red);
            //base
            WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(0, wall_thick / 2, 0), sBase);
            faces += WriteFaces(ref face_id, FieldMat.Base);
            //Map 物体
            foreach (BoxInfo bi in field_info.all_Boxs)
            {
                Microsoft.Robotics.PhysicalModel.Vector3 sBi = new Microsoft.Robotics.PhysicalModel.Vector3(bi.width , bi.thickness , bi.height);
                // Map boxes rest on the base top, with centre Y = 0.02 + thickness/2, so a 0.12
                // wall spans 0.02 to 0.14. Width maps to X and height to Z.
                Microsoft.Robotics.PhysicalModel.Vector3 sBi_Center = new Microsoft.Robotics.PhysicalModel.Vector3(bi.cx, wall_thick + bi.thickness / 2, bi.cz);
                WriteBoxVertex(ref vertexs, sBi_Center, sBi);
                faces += WriteFaces(ref face_id, bi.fm);
            }
            //写入OBJ文件
            writer.WriteLine("CLR");
            writer.WriteLine("# http://robot-sim.example");
            writer.WriteLine("");
            writer.WriteLine("mtllib SField.mtl");
            writer.WriteLine("");
            writer.Write(vertexs);
            writer.WriteLine("");
            writer.WriteLine("vn  0.00 -1.00  0.00");    //button 
            writer.WriteLine("vn  0.00  1.00  0.00");    //up
            writer.WriteLine("vn  1.00  0.00  0.00");    //right
            writer.WriteLine("vn -0.00 -0.00  1.00");    //front
            writer.WriteLine("vn -1.00 -0.00 -0.00");    //left
            writer.WriteLine("vn  0.00  0.00 -1.00");    //back
            writer.WriteLine(faces);
            writer.Close();
        }

        //生成场地盒子用自建坐标系，图形软件用左手坐标系
        public void GenFieldObjFileVirtual(string Rescue_Directorty, int ID, bool bWall)
        {
            ////在Rescue_Directorty下新建一个SField.Obj物体文件
            string BOSName = "SField" + ID;
            // Output is named "SField" + ID, using the parameter rather than the ID field, but it
            // still references the shared SField.mtl. It has no inner walls or cubes.
            if (File.Exists(Rescue_Directorty + BOSName + ".bos")) File.Delete(Rescue_Directorty + BOSName + ".bos");
            if (File.Exists(Rescue_Directorty + BOSName + ".Obj")) File.Delete(Rescue_Directorty + BOSName + ".Obj");
            if (File.Exists(Rescue_Directorty + BOSName + ".Obj.triangle.physics.2.7.bin")) File.Delete(Rescue_Directorty + BOSName + ".Obj.triangle.physics.2.7.bin");
            FileStream fs = new FileStream(Rescue_Directorty + BOSName + ".Obj", FileMode.OpenOrCreate);
            TextWriter writer = new StreamWriter(fs);  //实例化一个StreamWriter
            //写入场地信息
            float wall_thick = 0.02f;
            //场地面积
            float x = field_info.Dimension.X;
            float z = field_info.Dimension.Y;
            float h = 0.14f;
            float wall_h = h / 2 + wall_thick / 2;
            //生成场地盒子
            Microsoft.Robotics.PhysicalModel.Vector3 sBase = new Microsoft.Robotics.PhysicalModel.Vector3(x, wall_thick, z);
            Microsoft.Robotics.PhysicalModel.Vector3 sWall_x = new Microsoft.Robotics.PhysicalModel.Vector3(x, h, wall_thick);     //宽，高，长
            Microsoft.Robotics.PhysicalModel.Vector3 s_half_Wall_x = new Microsoft.Robotics.PhysicalModel.Vector3(x / 2, h, wall_thick);
            Microsoft.Robotics.PhysicalModel.Vector3 sWall_z = new Microsoft.Robotics.PhysicalModel.Vector3(wall_thick, h, z);
            Microsoft.Robotics.PhysicalModel.Vector3 s_half_Wall_z = new Microsoft.Robotics.PhysicalModel.Vector3(wall_thick, h, z / 2);
            string vertexs = "";
            string faces = "";
            int face_id = 0;
            // Without walls, four white strips 0.1 wide and 2 mm thick are laid just outside the
            // field edges at Y 0.02, and the base is widened by 0.6 on each axis (0.3 per side).
            if (!bWall)
            {   //场地面积
                float h_wall = 0.1f;
                float w = 0.6f;
                //left - right
                Microsoft.Robotics.PhysicalModel.Vector3 sWall_S_Left_right = new Microsoft.Robotics.PhysicalModel.Vector3(h_wall, 0.002f, z);     //宽，高，长
                WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(x / 2 + h_wall / 2, wall_thick, 0), sWall_S_Left_right);
                faces += WriteFaces(ref face_id, FieldMat.WhiteFrame);
                WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(-x / 2 - h_wall / 2, wall_thick, 0), sWall_S_Left_right);
                faces += WriteFaces(ref face_id, FieldMat.WhiteFrame);
                Microsoft.Robotics.PhysicalModel.Vector3 sWall_S_Up_down = new Microsoft.Robotics.PhysicalModel.Vector3(x + 2 * h_wall, 0.002f, h_wall);     //宽，高，长
                // up - down
                WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(0, wall_thick, z / 2 + h_wall / 2), sWall_S_Up_down);
                faces += WriteFaces(ref face_id, FieldMat.WhiteFrame);
                WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(0, wall_thick, -z / 2 - h_wall / 2), sWall_S_Up_down);
                faces += WriteFaces(ref face_id, FieldMat.WhiteFrame);
                //场地低盒子
                Microsoft.Robotics.PhysicalModel.Vector3 sWall_d = new Microsoft.Robotics.PhysicalModel.Vector3(x + w, wall_thick, z + w);
                WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(0, wall_thick / 2, 0), sWall_d);
                faces += WriteFaces(ref face_id, FieldMat.Base);
            }
            else
            {
                // left - right
                WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(x / 2 - wall_thick / 2, wall_h, 0), sWall_z);
                faces += WriteFaces(ref face_id, FieldMat.Wall);
                WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(-x / 2 + wall_thick / 2, wall_h, 0), sWall_z);
                faces += WriteFaces(ref face_id, FieldMat.Wall);
                // up - down   
                WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(0, wall_h, z / 2 - wall_thick / 2), sWall_x);
                faces += WriteFaces(ref face_id, FieldMat.Wall);
                WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(0, wall_h, -z / 2 + wall_thick / 2), sWall_x);
                faces += WriteFaces(ref face_id, FieldMat.Wall);
                //base
                WriteBoxVertex(ref vertexs, new Microsoft.Robotics.PhysicalModel.Vector3(0, wall_thick / 2, 0), sBase);
                faces += WriteFaces(ref face_id, FieldMat.Base);
            }
            //Map 物体
            foreach (BoxInfo bi in field_info.all_Boxs)
            {
                Microsoft.Robotics.PhysicalModel.Vector3 sBi = new Microsoft.Robotics.PhysicalModel.Vector3(bi.width, bi.thickness, bi.height  );
                Microsoft.Robotics.PhysicalModel.Vector3 sBi_Center = new Microsoft.Robotics.PhysicalModel.Vector3(bi.cx, wall_thick + bi.thickness / 2, bi.cz);
                WriteBoxVertex(ref vertexs, sBi_Center, sBi);
                faces += WriteFaces(ref face_id, bi.fm);
            }
            //写入OBJ文件
            writer.WriteLine("CLR");
            writer.WriteLine("# http://robot-sim.example");
            writer.WriteLine("");
            writer.WriteLine("mtllib SField.mtl");
            writer.WriteLine("");
            writer.Write(vertexs);
            writer.WriteLine("");
            writer.WriteLine("vn  0.00 -1.00  0.00");    //button 
            writer.WriteLine("vn  0.00  1.00  0.00");    //up
            writer.WriteLine("vn  1.00  0.00  0.00");    //right
            writer.WriteLine("vn -0.00 -0.00  1.00");    //front
            writer.WriteLine("vn -1.00 -0.00 -0.00");    //left
            writer.WriteLine("vn  0.00  0.00 -1.00");    //back
            writer.WriteLine(faces);
            writer.Close();
        }
        #endregion

        #region 获得超级宝石位置
        public Vector3 GetSuperGemPos_Secondary()
        {
            // Draws uniform points in the field inset by 0.15 on each side. A point is kept only
            // when its centre cell is not swamp or object box and no obstacle, blind area or trap
            // lies within 0.06. Y is 0.022, just above the base top. The loop has no try limit.
            Random r = new Random(System.DateTime.Now.Millisecond);
            while (true)
            {
                float range_width = field_info.Dimension.X / 2 - 0.15f;
                float range_height = field_info.Dimension.Y / 2 - 0.15f;
                float rx = ((float)r.NextDouble() * 2 - 1);
                float ry = ((float)r.NextDouble() * 2 - 1);
                Vector3 v = new Vector3(rx * range_width, 0.02f + 0.002f, ry * range_height);

                if (IsInSwampLand(v.X, v.Z)) continue;
                if (IsInObjectBox(v.X, v.Z) != CS.Rescue.Map.FieldObjectType.None) continue;
                if (IsInArea(v.X, v.Z, 0.06f, GameAreaType.Obstacle)) continue;
                if (IsInArea(v.X, v.Z, 0.06f, GameAreaType.BlindArea)) continue;
                if (IsInArea(v.X, v.Z, 0.06f, GameAreaType.Trap)) continue;
                return v;
            }
        }
        /// <summary>
        /// Picks one of four edges of the inset rectangle, then a random spot along it; out pos
        /// names the edge: 1 is +Z, 2 is -X, 3 is -Z, 4 is +X. On a 3.6 x 2.7 field the edges lie
        /// at X = ±1.65 and Z = ±1.2.
        /// </summary>
        public Vector3 GetSuperGemPos_Primary(out int pos)
        {
            Random r = new Random(System.DateTime.Now.Millisecond);
            while (true)
            {
                // NextDouble() × 3.999 is in [0, 3.999), so 1 + v truncates to 1 to 4 and one
                // branch always sets v3; the 1000 default is never returned.
                double v = r.NextDouble() * 3.999f;   //0----3
                pos = (int)(1 + v);
                Vector3 v3 = new Vector3(1000, 1000, 1000);
                float range_width = field_info.Dimension.X / 2 - 0.15f;
                float range_height = field_info.Dimension.Y / 2 - 0.15f;
                float rxy = ((float)r.NextDouble() * 2 - 1);
                if (pos == 1)
                    v3 = new Vector3(rxy * range_width, 0.02f + 0.002f, range_height);
                else if (pos == 2)
                    v3 = new Vector3(-range_width, 0.02f + 0.002f, rxy * range_height);
                else if (pos == 3)
                    v3 = new Vector3(rxy * range_width, 0.02f + 0.002f, -range_height);
                else if (pos == 4)
                    v3 = new Vector3(range_width , 0.02f + 0.002f, rxy * range_height);
                // A spot is rejected if its centre cell is swamp, trap or object box, or if an
                // obstacle lies within 0.04; both the edge and the spot are then drawn again.
                if (IsInSwampLand(v3.X, v3.Z)) continue;
                if (IsInTrap(v3.X, v3.Z)) continue;
                if (IsInObjectBox(v3.X, v3.Z) != CS.Rescue.Map.FieldObjectType.None) continue;
                if (IsInArea(v3.X, v3.Z, 0.04f, GameAreaType.Obstacle)) continue;

                return v3;
            }
        }
        #endregion
    }
}
