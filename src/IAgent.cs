/*
 * Drives a simulated mesh agent that wanders a field on its own, avoiding other entities, the two
 * team start points and blocked field cells. CheackObstacle is the shared probe: it refills movDir
 * with the directions still open and speedRatio with a slowdown factor, and the constructor and
 * Move read those fields right after calling it. The constructor samples a start point this way,
 * and Move steps a private position that Update copies into the entity each frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Robotics.Simulation.Engine;
using Microsoft.Robotics.PhysicalModel;
using Microsoft.Robotics.Simulation;
using Microsoft.Robotics.Simulation.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Dss.Core.Attributes;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace CS.Rescue.Lib
{
    public class IAgent : SimplifiedConvexMeshEnvironmentEntity
    {
        private Vector3 _initialPos = new Vector3(0.0f, 0.0f, 0.0f);
        private Vector3 _CurPos = new Vector3(0.0f, 0.0f, 0.0f);
        private Vector3 _CurRot = new Vector3(0.0f, 0.0f, 0.0f);
        private Vector3 _BlueStartPos = new Vector3(0.0f, 0.0f, 0.0f);
        private Vector3 _RedStartPos = new Vector3(0.0f, 0.0f, 0.0f);
        private FieldDesigner field = null;
        private List<VisualEntity> _Obstacles = new List<VisualEntity>();
        /// <summary>
        /// One flag per dirSpeed entry, true while that direction is open; rewritten by every
        /// CheackObstacle call.
        /// </summary>
        private bool[] movDir = new bool[8];
        /// <summary>
        /// Step speed scale in Move, from 0 up to 1, lowered near entities being approached.
        /// </summary>
        private float speedRatio = 1.0f;
        private DateTime Now = DateTime.Now;
        private int curDirection = 0;
        /// <summary>
        /// Eight X/Z pairs counterclockwise from +X in 45-degree steps: 0 is +X, 2 is +Z, 4 is -X,
        /// 6 is -Z, and odd indices are diagonals at about 0.7 per axis.
        /// </summary>
        private float[,] dirSpeed = { { 1, 0 }, { 0.7f, 0.7f }, { 0, 1 }, { -0.7f, 0.7f }, { -1, 0 }, { -0.7f, -0.7f }, { 0, -1 }, { 0.7f, -0.7f } };
        private int StepCount = 0;
        /// <summary>
        /// Random offsets added to the chosen direction's X and Z parts; kept between steps.
        /// </summary>
        private float ranX = 0;
        private float ranY = 0;

        /// <summary>
        /// Recomputes movDir and speedRatio for the candidate position nextPos; it returns nothing,
        /// so callers read those two fields afterwards.
        /// </summary>
        void CheackObstacle(Vector3 nextPos)
        {
            for (int i = 0; i < 8; i++)
                movDir[i] = true;

            List<Vector3> PosList = new List<Vector3>();
            PosList.Add(this._BlueStartPos);
            PosList.Add(this._RedStartPos);
            foreach (VisualEntity item in _Obstacles)
            {
                // Skips this agent itself, as SetMovingObjs does.
                if (item.Equals(this))
                    continue;

                PosList.Add(item.Position);
            }

            speedRatio = 1.0f;
            foreach (Vector3 pos in PosList)
            {
                for (int dir = 0; dir < 8; dir++)
                {
                    Vector3 pos2 = nextPos  + new Vector3(dirSpeed[dir, 0] * 0.1f, 0, dirSpeed[dir, 1] * 0.1f);
                    Vector3 pos3 = nextPos + new Vector3(dirSpeed[dir, 0] * 0.2f, 0, dirSpeed[dir, 1] * 0.2f);
                    float dist1 = (pos - nextPos).Length();
                    float dist2 = (pos - pos2).Length();
                    float dist3 = (pos - pos3).Length();

                    // A direction counts as heading toward pos only if probes 0.1 and 0.2 m along
                    // it get strictly closer; otherwise that entity neither slows nor closes it.
                    if (!(dist3 < dist2 && dist2 < dist1))//向障礙物方向前進
                        continue;
                    // dist1 does not depend on dir, so the cap is twice the distance to the
                    // nearest approached entity: one 0.3 m away gives speedRatio 0.6, and under
                    // 0.22 m that direction is closed.
                    if (speedRatio > (dist1) * 2)
                        speedRatio = (dist1) * 2;
                    if (dist1 < 0.22)
                        movDir[dir] = false;
                }
            }
            if (speedRatio > 1.0f)
                speedRatio = 1.0f;
            // Field half-extents less a 0.2 m margin; the dimension's Y component bounds the Z
            // axis.
            float Xlimit = field.field_info.Dimension.X / 2 - 0.2f;
            float Zlimit = field.field_info.Dimension.Y / 2 - 0.2f;
            // Samples a 9 by 9 grid at 0.05 m spacing, up to 0.2 m either way from nextPos, in
            // field-centered coordinates.
            for (int dx = -4; dx <= 4; dx++)
            {
                for (int dz = -4; dz <= 4; dz++)
                {
                    float x1 = nextPos.X + dx * 0.05f - field.Position.X;
                    float z1 = nextPos.Z + dz * 0.05f - field.Position.Z;
                    bool inRange = true;
                    if (x1 > Xlimit)
                        inRange = false;
                    if (x1 < -Xlimit)
                        inRange = false;
                    if (z1 > Zlimit)
                        inRange = false;
                    if (z1 < -Zlimit)
                        inRange = false;

                    if (inRange)
                    {
                        // An in-bounds sample still counts as blocked if its cell has the Trap,
                        // Obstacle or ObjectBox bit.
                        byte GateType = field.GetPointType(x1, z1);
                        inRange = (GateType & (int)GameAreaType.Trap) == 0 && (GateType & (int)GameAreaType.Obstacle) == 0 && (GateType & (int)GameAreaType.ObjectBox) == 0;
                    }
                    if (!inRange)
                    {
                        // A blocked sample closes each direction whose band, within 2 grid steps
                        // of its line on its side, holds it: dx 3, dz 1 closes 0 (+X) and 1
                        // (|dx-dz| is 2). A blocked sample at nextPos closes all eight.
                        if (dx >= 0 && Math.Abs(dz) <= 2)
                            movDir[0] = false;
                        if (dx <= 0 && Math.Abs(dz) <= 2)
                            movDir[4] = false;
                        if (dz >= 0 && Math.Abs(dx) <= 2)
                            movDir[2] = false;
                        if (dz <= 0 && Math.Abs(dx) <= 2)
                            movDir[6] = false;
                        if (dx >= 0 && Math.Abs(dx - dz) <= 2)
                            movDir[1] = false;
                        if (dx <= 0 && Math.Abs(dx - dz) <= 2)
                            movDir[5] = false;
                        if (dz >= 0 && Math.Abs(dx + dz) <= 2)
                            movDir[3] = false;
                        if (dz <= 0 && Math.Abs(dx + dz) <= 2)
                            movDir[7] = false;
                    }
                }
            }
        }
        /// <summary>
        /// Replaces the avoided list with a copy of Obs that leaves out this agent, compared by
        /// reference.
        /// </summary>
        public void SetMovingObjs(List<VisualEntity> Obs)
        {
            _Obstacles = new List<VisualEntity>();
            foreach (VisualEntity item in Obs)
            {
                if (item == this)
                    continue;
                _Obstacles.Add(item);
            }
        }

        public IAgent(string ObjFile,FieldDesigner fd,List<VisualEntity> Obs)
            : base(new Microsoft.Robotics.PhysicalModel.Vector3(), ObjFile, null)
        {
            MeshRotation = new Microsoft.Robotics.PhysicalModel.Vector3(0, 180.0f, 0);
            field = fd;
            // The list is kept by reference, so later changes to it reach CheackObstacle.
            this._Obstacles = Obs;
            // The start points are shifted by the field position.
            _BlueStartPos = new Microsoft.Xna.Framework.Vector3(fd.field_info.StartPoint_BlueA.X + fd.Position.X, 0.002f, fd.field_info.StartPoint_BlueA.Z + fd.Position.Z);
            _RedStartPos = new Microsoft.Xna.Framework.Vector3(fd.field_info.StartPoint_RedA.X + fd.Position.X, 0.002f, fd.field_info.StartPoint_RedA.Z + fd.Position.Z);
            bool findpos = false;
            Microsoft.Xna.Framework.Vector3 tempPos = this.Position;
            // Draws X in [-1.6, 1.6) and Z in [-1.15, 1.15) m around the field position and keeps
            // the first point where all eight directions are open.
            while (!findpos)
            {
                double px = (ran.NextDouble() - 0.5) * 3.2;
                double pz = (ran.NextDouble() - 0.5) * 2.3;
                tempPos = new Microsoft.Xna.Framework.Vector3((float)px + fd.Position.X, 0.005f, (float)pz + fd.Position.Z);
                CheackObstacle(tempPos);
                findpos = movDir[0] && movDir[1] && movDir[2] && movDir[3] && movDir[4] && movDir[5] && movDir[6] && movDir[7];
            }

            // NextDouble is below 1, so times 7.99 truncates to an index from 0 to 7.
            curDirection = (int)(ran.NextDouble() * 7.99);
            //碰到障礙物則重抽，直到不會碰到障礙物
            _initialPos = tempPos;
            _CurPos = tempPos;
            Position = tempPos;
            field = fd;
            MeshEntityType = MeshEntityType.Physics;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public IAgent()
        {            
        }

        /// <summary>
        /// Called whenever motion updates are available (alerts observers of the state of this entity for up to last 30 milliseconds).
        /// </summary>
        /// <param name="update"></param>
        public override void Update(FrameUpdate update)
        {
            // Move only changes _CurPos, so the pose is written here every frame before the base
            // update.
            Position = _CurPos;
            Rotation = _CurRot;
            base.Update(update);
        }

        /// <summary>
        /// Reset robot to initial pose
        /// </summary>
        public void ResetPose()
        {
            // The reset takes effect at the next Update.
            _CurPos = _initialPos;
            _CurRot = new Vector3(0.0f, 0.0f, 0.0f);
        }

        /// <summary>
        /// Steps from _CurPos in the first open direction, trying the current one first, then the
        /// rest counterclockwise; if all eight are closed it returns without moving or updating
        /// Now.
        /// </summary>
        public void Move()
        {
            Vector3 CurPos = this._CurPos;

            CheackObstacle(CurPos);
            StepCount++;
            if (StepCount % 200 == 0)
                curDirection = (int)(ran.NextDouble() * 7.99);
            for (int i = curDirection; i < curDirection + 8; i++)
            {
                int dir = i % 8;
                if (movDir[dir])
                {
                    // Jitter is redrawn in [-0.15, 0.15) per axis only when the current direction
                    // is kept; after a turn the old jitter carries over.
                    if (this.curDirection == dir)
                    {
                        ranX = ((float)ran.NextDouble() - 0.5f) * 0.3f;
                        ranY = ((float)ran.NextDouble() - 0.5f) * 0.3f;
                    }

                    float velocity = 0.06f * this.speedRatio;//m/s
                    float accVelocity = 0.06f * this.speedRatio;//m/s
                    // dTime is the time since the last step, clamped to 0.1 s; a step is then at
                    // most about 0.006 m at full speed.
                    float dTime = (float)(DateTime.Now - Now).TotalSeconds;
                    if (dTime > 0.1)
                        dTime = 0.1f;
                    Now = DateTime.Now;
                    // Example: speedRatio 1, dTime 0.05, dir 1 and ranX 0 move X by 0.06 * 0.05 *
                    // 0.7 = 0.0021 m.
                    this._CurPos.X += velocity * dTime * (dirSpeed[dir, 0] + ranX);
                    this._CurPos.Z += accVelocity  * dTime * (dirSpeed[dir, 1] + ranY);
                    curDirection = dir;
                    return;
                }
            }

        }

        /// <summary>
        /// Initialize this robot.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="physicsEngine"></param>
        public override void Initialize(GraphicsDevice device, PhysicsEngine physicsEngine)
        {
            try
            {
                base.Initialize(device, physicsEngine);
            }
            catch (Exception ex)
            {
                // A failing base initialization is not rethrown; its message stays in errorString.
                errorString = ex.Message;
            }
        }
        public string errorString;

        /// <summary>
        /// One generator shared by all agents, seeded from the current millisecond (0 to 999).
        /// </summary>
        static Random ran = new Random(DateTime.Now.Millisecond);
    }
}
