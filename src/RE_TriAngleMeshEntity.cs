using System;
using System.Drawing.Design;
using System.ComponentModel;
using Microsoft.Ccr.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.ServiceModel.Dssp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Robotics.PhysicalModel;
using Microsoft.Robotics.Simulation;
using Microsoft.Robotics.Simulation.Engine;
using Microsoft.Robotics.Simulation.Physics;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace CS.Rescue.Lib
{  
    [DataContract]
    [Editor(typeof(GenericObjectEditor), typeof(UITypeEditor))]
    public class RE_TriAngleMeshEntity : TriangleMeshEnvironmentEntity
    {
        #region Private Fields
        private DIY_WheelWithArm_RobotEntity _BlueBot;
        private DIY_WheelWithArm_RobotEntity _RedBot;
        private Vector3 _initialPos;
        /// <summary>
        /// State 2 is used only for the object's first appearance at second 0; later appearances
        /// use state 1.
        /// </summary>
        private int cur_state = 0; //0: disabled, 1: enabled, red can see, blue can't, 2: enabled, red can't see, blue can see
        private Vector3 pos; //position on field board, coordinate format the same as the robot

        public void SetRobots(DIY_WheelWithArm_RobotEntity red, DIY_WheelWithArm_RobotEntity blue)
        {
            _RedBot = red;
            _BlueBot = blue;
        }

        int ShowSeconds = Int32.MaxValue;
        int HideSeconds = Int32.MaxValue;
        /// <summary>
        /// Shared across instances so that objects created in the same millisecond still get
        /// different seeds.
        /// </summary>
        static int tseed=1; //to make sure entities of the same type have different random numbers
        public void SetShowTime(int AppearTime, int DisAppearTime)
        {
            Random rand = new Random(DateTime.Now.Millisecond + tseed++);
            // Each interval is scaled by a random factor in [0.5, 1.5). For example, AppearTime 60
            // gives a value between 30 and 89 seconds.
            ShowSeconds = (int)((0.5f + 1.0f * rand.NextDouble()) * AppearTime);
            HideSeconds = (int)((0.5f + 1.0f * rand.NextDouble()) * DisAppearTime);
        }

        #endregion Private Fields

        #region Constructor
        /// <summary>
        /// Empty constructor. This is used by the DSS Manifest-loading. Strongly recommend
        /// that this is included.
        /// </summary>
        public RE_TriAngleMeshEntity()
            : base()
        {
        }

        public RE_TriAngleMeshEntity(Microsoft.Robotics.PhysicalModel.Vector3 initialPos, string meshResource, Shape physicsShape)
            : base(initialPos, meshResource, physicsShape)
        {

        }
        #endregion

        void UpdateObjectInfo(int new_state, int cur_second=0) 
        {
            if (_RedBot == null || _BlueBot == null)
                return;

            // Robots are told only when the state changes, not on every frame.
            if (cur_state == new_state) return;

            // The move from the first appearance (2) to normal showing (1) is recorded without
            // notifying the robots.
            if (cur_state == 2 && new_state == 1) { cur_state = new_state; return;} //ignore this change since each robot's update rate is half of the environment's

            cur_state = new_state;
            // Time tells the robots how long the object remains: the hide length when it is gone,
            // or the seconds left when it is shown.
            int time = HideSeconds;
            if (cur_state > 0)
                time = ShowSeconds - cur_second;

            _RedBot.UpdateObjectInfo((int)pos.X, (int)pos.Z, cur_state > 0 ? 1 : 0, time);
            _BlueBot.UpdateObjectInfo((int)pos.X, (int)pos.Z, cur_state > 0 ? 1 : 0, time);
        }

        public override void Update(FrameUpdate update)
        {
            //handle game specific runtime info, appear and disappear of the objects
            if (ShowSeconds > 480) //each game is 480 seconds
            {
                base.Update(update);
                return;
            }

            int seconds = (int)_BlueBot.GetTime();
            // The position in the show/hide cycle. The object is shown from 0 to ShowSeconds
            // inclusive and hidden after that.
            long state = seconds % (ShowSeconds + HideSeconds);
            if (state > ShowSeconds) //show/hide interval
            {
                // Hides the object by moving it far off the field instead of removing it.
                Position = new Vector3(_initialPos.X + 2000, _initialPos.Y + 0.01f, _initialPos.Z + 2000);
                UpdateObjectInfo(0,0);
            }
            else //appears on interval
            {
                // The object reappears only when neither robot is within 0.33 m, so it is never
                // placed on top of a robot.
                if ((_initialPos - _BlueBot.Position).Length() > 0.33f && (_initialPos - _RedBot.Position).Length() > 0.33f)
                {
                    Position = _initialPos;
                    
                    if(seconds == 0) //special case, half second longer when first showup
                        UpdateObjectInfo(2, 0  );
                    else
                        UpdateObjectInfo(1, (int)state  );
                }
            }

            base.Update(update);
        }

        public override void Initialize(GraphicsDevice device, PhysicsEngine physicsEngine)
        {
            base.Initialize(device, physicsEngine);
            _initialPos = Position;

            // Converts the world position into field units, 100 per meter, then clamps each axis
            // to 0–999 before sending it to the robots.
            pos = GonvertTo_PositionOnField(_initialPos);

            pos.X = (pos.X < 0) ? 0 : (pos.X > 999) ? 999 : pos.X;
            pos.Z = (pos.Z < 0) ? 0 : (pos.Z > 999) ? 999 : pos.Z;
        }
        private Vector3 GonvertTo_PositionOnField(Vector3 pos)
        {
            // Z below 5 selects the near field and other values the far field, each with its own
            // origin. For example, X 0.2 on the near field gives (1.2-0.2)*100 = 100.
            if (pos.Z < 5) //get position on my field
            {
                pos.X = (1.2f - pos.X) * 100;
                pos.Z = (pos.Z + 0.9f) * 100;
            }
            else
            {
                pos.X = (1.8f - pos.X) * 100;
                pos.Z = (pos.Z - 8.65f) * 100;
            }
            return pos;
        }
    }
}
