using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml.Serialization;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Robotics.Simulation.Engine;
using Microsoft.Robotics.Simulation;
using Microsoft.Robotics.PhysicalModel;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.Core.DsspHttp;
using SimMath = Microsoft.Robotics.Simulation.Math;
using Microsoft.Robotics.Simulation.Physics;
using Microsoft.Robotics.Simulation.Actuators;
using Microsoft.Robotics.Simulation.Sensors;
using Microsoft.Ccr.Core;
using W3C.Soap;
using SimulationEngine = Microsoft.Robotics.Simulation.Engine;
using dss = Microsoft.Dss.Services;
using xna = Microsoft.Xna.Framework;
using Vector3 = Microsoft.Robotics.PhysicalModel.Vector3;
using Vector4 = Microsoft.Robotics.PhysicalModel.Vector4;
using CS.Base.RobotDesign;
using CS.Base.Doc;

namespace CS.Rescue.Lib
{
    /// <summary>
    /// Every sensor reading, actuator command and LED value lives in _SensorValues at the index of
    /// its COMPONENT_ENUM value, so the sensor updates, the AI exchange and the LED mirroring all
    /// read and write the same array.
    /// </summary>
    [DataContract, Browsable(false), Editor(typeof(Microsoft.Robotics.Simulation.GenericObjectEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public class DIY_WheelWithArm_RobotEntity : DIY_WheelRobot_Entity
    {
        #region My AI test function on the server side
        /// <summary>
        /// When false, UpdateInfo_ForOppoRob_inner replaces the message value sent to the opponent
        /// with 0; the position is still sent.
        /// </summary>
        private bool bUpdateOppoSMS = true;
        /// <summary>
        /// Receiver of this robot's message value and position; while null, nothing is forwarded
        /// even if forwarding is switched on.
        /// </summary>
        private DIY_WheelWithArm_RobotEntity _oppoRob = null;
        /// <summary>
        /// Forwarding to the opponent stays off until SetUpdateInfo_ForOppoRob(true) is called.
        /// </summary>
        private bool _bUpdateOppoInfo = false;

        public void SetUpdateOppoSMS(bool val)
        {
            bUpdateOppoSMS = val;
        }

        public void SetOpponentRob(DIY_WheelWithArm_RobotEntity rob) { _oppoRob = rob; }

        /// <summary>
        /// Runs from ExeAI on each AI step. It takes the message value from this robot's AI and the
        /// two position slots last written by UpdateGPSSensor, and pushes them into the opponent's
        /// AI through the opponent's UpdateRobInfo. When position updates are off or the robot is
        /// in the blind area, those slots hold 0,0, so that is what the opponent receives.
        /// </summary>
        private void UpdateInfo_ForOppoRob_inner()
        {
            if (!_bUpdateOppoInfo) return;
            int sms = _AILoader.gGetMySMS();
            if (!bUpdateOppoSMS) sms = 0;
            if (_oppoRob != null) _oppoRob.UpdateRobInfo(sms, _SensorValues[(int)(COMPONENT_ENUM.POSITION_SENSOR)],
                _SensorValues[(int)(COMPONENT_ENUM.POSITION_SENSOR) + 1]);
        }

        /// <summary>
        /// Receiving side of UpdateInfo_ForOppoRob_inner: the values are passed unchanged into this
        /// robot's own AI loader.
        /// </summary>
        public void UpdateRobInfo(int sms, int X, int Y)
        {
            _AILoader.gUpdateRobInfo(sms, X, Y);
        }

        public void SetUpdateInfo_ForOppoRob(bool val) { _bUpdateOppoInfo = val; }
        
        /// <summary>
        /// Passes object state straight through to the AI loader, with no range checks here.
        /// </summary>
        public void UpdateObjectInfo(int x, int y, int state, int duration)
        {
            _AILoader.gUpdateObjectInfo(x, y, state, duration);
        }

        /// <summary>
        /// Returns cached slot values only and triggers no capture. Distances are as scaled in
        /// UpdateUltraSonicSensors (Distance times 100, truncated), and the compass value is in
        /// 0..359 as produced by UpdateCompassAndTiltSensors.
        /// </summary>
        public void GetSensorValue(out int UsF, out int UsB, out int UsL, out int UsR, out int CsL, out int CsR, 
                                                        out int Rot, out float RotSpL, out float RotSpR)
        {
            UsF = _SensorValues[(int)(COMPONENT_ENUM.ULTRA_SONIC_SENSOR)];
            UsB = _SensorValues[(int)(COMPONENT_ENUM.ULTRA_SONIC_SENSOR_1)];
            UsL = _SensorValues[(int)(COMPONENT_ENUM.ULTRA_SONIC_SENSOR_2)];
            UsR = _SensorValues[(int)(COMPONENT_ENUM.ULTRA_SONIC_SENSOR_3)];
            CsL = _SensorValues[(int)(COMPONENT_ENUM.COLOR_SENSOR_1)];
            CsR = _SensorValues[(int)(COMPONENT_ENUM.COLOR_SENSOR_2)];
            Rot = _SensorValues[(int)(COMPONENT_ENUM.COMPASS_SENSOR)];
            // Axle speed is scaled by 60 / 3.14159; for example, an AxleSpeed of 2 gives about
            // 38.2.
            RotSpL = LeftWheel.Wheel.WheelState.AxleSpeed * 60 / 3.14159f;
            RotSpR = RightWheel.Wheel.WheelState.AxleSpeed * 60 / 3.14159f;
        }
        #endregion

        #region For rescue rule recording and job competition
        /// <summary>
        /// Timestamped snapshot of the robot's position, rotation and color sensor eye points,
        /// filled by SetRecPos.
        /// </summary>
        public class RulePoses
        {
            public DateTime time;
            public xna.Vector3 Pos;
            public xna.Vector3 Rot;
            public xna.Vector3 Left_CS_Pos;
            public xna.Vector3 Right_CS_Pos;
        };
        /// <summary>
        /// RulePos_Unload is filled when the robot enters FindObjectStart or UnloadObjectStart and
        /// is reset to the (100,100,100) marker by StartSearch; RulePos_Current is rewritten at the
        /// start of each Update.
        /// </summary>
        public RulePoses RulePos_Unload = new RulePoses();
        public RulePoses RulePos_Current = new RulePoses();

        /// <summary>
        /// Set by ReplaceMyPose and consumed by the next Update, which applies _newPosition and
        /// _newRotation and then clears it.
        /// </summary>
        private bool _bRepalce = false;
        /// <summary>
        /// CompetitionType 0 records both color sensor eye points. Type 1 records sensor 2's eye
        /// point into both fields, because CreateChidren does not build sensor 1 in that mode. Any
        /// other type leaves the eye fields as they were. The eye points come from _CS_Pos1 and
        /// _CS_Pos2, which only UpdateColorSensors refreshes.
        /// </summary>
        private void SetRecPos(ref RulePoses pos)
        {
            pos.time = System.DateTime.Now;
            pos.Pos = Position;
            pos.Rot = Rotation;
            if (CompetitionType == 0)
            {
                if (_ColorSensor_1 != null) pos.Left_CS_Pos = _CS_Pos1;
                if (_ColorSensor_2 != null) pos.Right_CS_Pos = _CS_Pos2;
            }
            else if (CompetitionType == 1)
            {
                if (_ColorSensor_2 != null) pos.Left_CS_Pos = pos.Right_CS_Pos = _CS_Pos2;
            }
        }

        /// <summary>
        /// The pose is not moved here; Update applies it after base physics and the sensor refresh.
        /// This overload keeps the rotation read at call time, not the rotation at the moment the
        /// pose is applied.
        /// </summary>
        public void ReplaceMyPose(xna.Vector3 pos) { _newPosition = pos; _newRotation = Rotation; _bRepalce = true; }
        public void ReplaceMyPose(xna.Vector3 pos, xna.Vector3 rot) { _newPosition = pos; _newRotation = rot; _bRepalce = true; }
        #region For CS rules
        /// <summary>
        /// Chooses which color sensors CreateChidren builds, whether CreateColorSensor relocates
        /// them, and how SetRecPos records them. It must be set before CreateChidren runs, which
        /// the CT constructor does.
        /// </summary>
        private int _CompetitionType = 0;
        public int CompetitionType
        {
            get { return _CompetitionType; }
            set { _CompetitionType = value; }
        }
        #endregion
        #region For CS rules
        /// <summary>
        /// Setting Team also recolors the team LED if one was built. Update runs the frame rate
        /// check only for Team 1.
        /// </summary>
        private int _Team = 1;
        public int Team
        {
            get { return _Team; }
            set 
            { 
                _Team = value;
                if (_LED_Team != null) _LED_Team.team = value;
            }
        }
        #endregion

        /// <summary>
        /// Transitions happen in SetActuatorCommand. In this class, only StartSearch returns the
        /// state to Search after FindObject or UnloadObject is reached.
        /// </summary>
        public enum SearchState { Search, FindObjectStart, FindObject, UnloadObjectStart, UnloadObject };
        protected SearchState _RobSearchState = SearchState.Search;
        public SearchState RobSearchState
        {
            get { return _RobSearchState; }
        }
        /// <summary>
        /// Only the position and the two eye points of RulePos_Unload are reset, to (100,100,100);
        /// its time and rotation keep their last values.
        /// </summary>
        public void StartSearch()
        {
            _RobSearchState = SearchState.Search;
            RulePos_Unload.Left_CS_Pos = new xna.Vector3(100, 100, 100);
            RulePos_Unload.Right_CS_Pos = new xna.Vector3(100, 100, 100);
            RulePos_Unload.Pos = new xna.Vector3(100, 100, 100);
        }
        #endregion

        #region Motion Control
        /// <summary>
        /// All AI calls (load, sensor input, commands, image processing, opponent data) go through
        /// this one loader.
        /// </summary>
        CSR.AILoader _AILoader = new CSR.AILoader();
       
        /// <summary>
        /// Last value passed to NewAction: Stop sends -1, Start and Pause send 0, Play sends 1.
        /// </summary>
        private int _MyActionID = 0;
        private PlayState play_state = PlayState.Stop;

        public int MyActionID
        {
            get { return _MyActionID; }
        }

        public PlayState GetPlayState() 
        {
            return play_state;
        }

        private string _AI_File = null;
        public string AI_File
        {
            get { return _AI_File; }
            set { _AI_File = value; }
        }
        private string _ImageProcess_File = null;
        public string ImageProcess_File
        {
            get { return _ImageProcess_File; }
            set { _ImageProcess_File = value;}
        }

        /// <summary>
        /// Passed to SetSpeedInner each time ExeAI applies the AI's wheel command.
        /// </summary>
        public float SpeedRatio = 1.0f;

        /// <summary>
        /// Values above 1 turn on front camera capture in UpdateSensors and make ExeAI pass
        /// ImgProc_Results to the AI.
        /// </summary>
        int _CS_Cat = 0;
        public int CS_Cat { get { return _CS_Cat; } set { _CS_Cat = value; } }

        /// <summary>
        /// Falls back to the literal "TeamName" when the loader's name is null or empty.
        /// </summary>
        public string GetTeamName()
        {
            if (_AILoader.TeamName != null && _AILoader.TeamName.Length > 0) return _AILoader.TeamName;
            else return "TeamName";
        }

        /// <summary>
        /// Passes the position and count straight to the AI loader.
        /// </summary>
        public void SetSuperObj(int x, int y, int num)
        {
            _AILoader.gSetSuperObj(x, y, num);
        }

        /// <summary>
        /// Counts consecutive stopped AI steps with the same LED request; it is set to -1 after a
        /// target state is reached or when the robot moves.
        /// </summary>
        int StopedTimeUnits = 0;
        /// <summary>
        /// While true, UpdateGPSSensor reports 0,0 instead of the field position.
        /// </summary>
        public bool bInBlindArea = false;
        /// <summary>
        /// The current AI is unloaded first, so any failure leaves no AI loaded. The file is copied
        /// into the temp CSR folder under this entity's State.Name, overwriting an older copy, and
        /// that copy is what gets loaded; robots with different names therefore load separate
        /// files. Returns false when the file is missing, the load fails, or an exception occurs;
        /// the exception message is shown in a message box.
        /// </summary>
        private bool LoadAI()
        {
            try
            {
                _AILoader.UnLoadAI();
                if (!File.Exists(_AI_File)) return false;
                string destFile = CSF.Get(CSFolder.Temp) + "CSR\\" + State.Name + ".dll";
                File.Copy(_AI_File, destFile, true);
                bool res = _AILoader.LoadAI(destFile);

                if (!res) 
                { 
                    _AILoader.UnLoadAI(); 
                    return false; 
                }
                
                return true;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Stores the path so that a later Start reloads the same file.
        /// </summary>
        public bool LoadAI(string AI_FileName)
        {
            _AI_File = AI_FileName;
            return LoadAI();
        }
        /// <summary>
        /// Unloads through the loader; _AI_File is kept, so Start will load it again.
        /// </summary>
        public void UnLoadAI()
        {
            _AILoader.UnLoadAI();
        }

        /// <summary>
        /// Packs the values of the present components, in enum order from ULTRA_SONIC_SENSOR
        /// through CLOCK_SENSOR, into consecutive entries of data. For example, if only the first
        /// and third slots of that range are present, they land in data[0] and data[1]. Returns
        /// false as soon as more components are present than _SensorPara_Num allows.
        /// </summary>
        private bool GetSensorData(ref Int32[] data)
        {
            int index = -1;
            for (int i = (int)(COMPONENT_ENUM.ULTRA_SONIC_SENSOR); i < (int)(COMPONENT_ENUM.CLOCK_SENSOR) + 1; i++)
            {
                if (bComponent[i])
                {
                    index++;
                    if (index >= _SensorPara_Num) return false;
                    data[index] = _SensorValues[i];
                }
            }
            return true;
        }
        /// <summary>
        /// Same packing as GetSensorData, into a fresh array sized _SensorPara_Num, always from the
        /// live values and with no clock substitution.
        /// </summary>
        public virtual bool GetData(out Int32[] data)
        {
            int index = -1;
            data = new Int32[_SensorPara_Num];
            for (int i = (int)(COMPONENT_ENUM.ULTRA_SONIC_SENSOR); i < (int)(COMPONENT_ENUM.CLOCK_SENSOR) + 1; i++)
            {
                if (bComponent[i])
                {
                    index++;
                    if (index >= _SensorPara_Num) return false;
                    data[index] = _SensorValues[i];
                }
            }
            return true;
        }
        /// <summary>
        /// Same packing, with two changes. The CLOCK_SENSOR entry is replaced by the time argument.
        /// The other entries come from the live slots when delay is 0, otherwise from row delay of
        /// _SensorValuesRecord, which holds the slots as they were delay Update calls ago. delay
        /// must therefore stay within 0..9.
        /// </summary>
        private bool GetSensorData(ref Int32[] data, int time, int delay)
        {
            int index = -1;
            for (int i = (int)(COMPONENT_ENUM.ULTRA_SONIC_SENSOR); i < (int)(COMPONENT_ENUM.CLOCK_SENSOR) + 1; i++)
            {
                if (bComponent[i])
                {
                    index++;
                    if (index >= _SensorPara_Num) return false;
                    if (i == (int)(COMPONENT_ENUM.CLOCK_SENSOR)) data[index] = time;
                    else
                    {
                        if (delay == 0) data[index] = _SensorValues[i];
                        else data[index] = _SensorValuesRecord[delay, i];
                    }
                    RE_Component com = DIY_Helper.FindComponent(_re_interface, (COMPONENT_ENUM)i);
                }
            }
            return true;
        }
        /// <summary>
        /// LED indexes 0..3 select _LED1.._LED4, and other indexes or LEDs that were not built are
        /// ignored. For wheeled robots, SetActuatorCommand overwrites these colors on the next AI
        /// step.
        /// </summary>
        public virtual void SetLED(int LED, int state)
        {
            if (_LED1 != null && LED == 0) _LED1.color = state;
            if (_LED2 != null && LED == 1) _LED2.color = state;
            if (_LED3 != null && LED == 2) _LED3.color = state;
            if (_LED4 != null && LED == 3) _LED4.color = state;
        }
        /// <summary>
        /// Reads the AI's command array and copies it into the slots of the present actuator
        /// components, in enum order from LEFT_WHEEL through LA_ROT, mirroring the sensor packing.
        /// Returns false if more actuators are present than _ActuatorPara_Num. For wheeled robots
        /// it then clamps and applies the wheel speeds, updates the search state and mirrors the
        /// LED slots onto the LED entities.
        /// </summary>
        private bool SetActuatorCommand(float speedRatio)
        {
            // The array length comes from the actuator count made in CreateChidren.
            Int32[] data = new Int32[_ActuatorPara_Num];
            _AILoader.GetActuatorCommand(data);
            int index = -1;
            for (int i = (int)(COMPONENT_ENUM.LEFT_WHEEL); i < (int)(COMPONENT_ENUM.LA_ROT) + 1; i++)
            {
                if (bComponent[i])
                {
                    index++;
                    if (index >= _ActuatorPara_Num) return false;
                    _SensorValues[i] = data[index];
                    RE_Component com = DIY_Helper.FindComponent(_re_interface, (COMPONENT_ENUM)i);
                }
            }
            if (DIY_Type == RobotType.DIY_WHEELED)
            {
                // Wheel commands are clamped to -5..5 before use; for example, commands 8 and -7
                // become 5 and -5.
                if (_SensorValues[(int)(COMPONENT_ENUM.LEFT_WHEEL)] > 5) _SensorValues[(int)(COMPONENT_ENUM.LEFT_WHEEL)] = 5;
                if (_SensorValues[(int)(COMPONENT_ENUM.RIGHT_WHEEL)] > 5) _SensorValues[(int)(COMPONENT_ENUM.RIGHT_WHEEL)] = 5;
                if (_SensorValues[(int)(COMPONENT_ENUM.LEFT_WHEEL)] < -5) _SensorValues[(int)(COMPONENT_ENUM.LEFT_WHEEL)] = -5;
                if (_SensorValues[(int)(COMPONENT_ENUM.RIGHT_WHEEL)] < -5) _SensorValues[(int)(COMPONENT_ENUM.RIGHT_WHEEL)] = -5;
                SetSpeedInner(_SensorValues[(int)(COMPONENT_ENUM.LEFT_WHEEL)], _SensorValues[(int)(COMPONENT_ENUM.RIGHT_WHEEL)],
                    speedRatio);
                
                bool IsRobStopped = (_SensorValues[(int)(COMPONENT_ENUM.LEFT_WHEEL)] == 0 && _SensorValues[(int)(COMPONENT_ENUM.RIGHT_WHEEL)] == 0);
                // The state machine is frozen once FindObject or UnloadObject is reached; here the
                // robot must be stopped (both wheel commands 0) while the LED_LIGHT slot requests
                // 1 or 2.
                if (RobSearchState != SearchState.UnloadObject && RobSearchState != SearchState.FindObject)
                {
                    // On the first qualifying step the state becomes FindObjectStart, the pose is
                    // recorded into RulePos_Unload and the counter goes from 0 to 1. At step n the
                    // counter is n, so the 41st consecutive step (counter 41 > 40) reaches
                    // FindObject. Switching the request to 2 mid-wait restarts the count under
                    // UnloadObjectStart.
                    if (_SensorValues[(int)(COMPONENT_ENUM.LED_LIGHT)] == 1 & IsRobStopped == true)
                    {
                        if (RobSearchState != SearchState.FindObjectStart)
                        {
                            StopedTimeUnits = 0;
                            _RobSearchState = SearchState.FindObjectStart;
                            SetRecPos(ref RulePos_Unload);
                        }
                        StopedTimeUnits++;
                        if (StopedTimeUnits > 40 && RobSearchState == SearchState.FindObjectStart)
                        {
                            _RobSearchState = SearchState.FindObject;
                            StopedTimeUnits = -1;
                        }
                    }
                    else if (_SensorValues[(int)(COMPONENT_ENUM.LED_LIGHT)] == 2 & IsRobStopped == true)
                    {
                        // Same timing as the LED 1 branch: 41 consecutive stopped steps lead from
                        // UnloadObjectStart to UnloadObject, and the pose is recorded on entry.
                        if (RobSearchState != SearchState.UnloadObjectStart)
                        {
                            StopedTimeUnits = 0;
                            _RobSearchState = SearchState.UnloadObjectStart;
                            SetRecPos(ref RulePos_Unload);
                        }
                        StopedTimeUnits++;
                        if (StopedTimeUnits > 40 && RobSearchState == SearchState.UnloadObjectStart)
                        {
                            StopedTimeUnits = -1;
                            _RobSearchState = SearchState.UnloadObject;
                        }
                    }
                    else
                    {
                        // Moving, or any LED request other than 1 or 2, cancels a pending wait and
                        // returns to Search.
                        StopedTimeUnits = -1;
                        _RobSearchState = SearchState.Search;
                    }
                }
                
                // The four LED entities show whatever the AI wrote into their command slots on
                // this step.
                if (_LED1 != null) _LED1.color = _SensorValues[(int)(COMPONENT_ENUM.LED_LIGHT)];
                if (_LED2 != null) _LED2.color = _SensorValues[(int)(COMPONENT_ENUM.LED_LIGHT_GREEN)];
                if (_LED3 != null) _LED3.color = _SensorValues[(int)(COMPONENT_ENUM.LED_LIGHT_RED)];
                if (_LED4 != null) _LED4.color = _SensorValues[(int)(COMPONENT_ENUM.LED_LIGHT_BLUE)];
            }
            return true;
        }
        /// <summary>
        /// Zeroes the wheels with the two- or four-wheel overload to match the drive type, turns
        /// off LED1, and signals action -1 to the AI.
        /// </summary>
        public virtual void Stop()
        {
            if (_LED1 != null) _LED1.color = 0;
            if (DIY_Type == RobotType.DIY_WHEELED)
            {
                SetSpeed(0, 0);
            }
            else
                SetSpeed(0, 0, 0, 0);
            play_state = PlayState.Stop;
            NewAction(-1);
        }
        /// <summary>
        /// Signals action 0 without touching the wheels, so the last speed command stays in effect.
        /// </summary>
        public virtual void Pause()
        {
            play_state = PlayState.Pause;
            NewAction(0);
        }
        /// <summary>
        /// Resets the clock and reloads the AI from _AI_File, but leaves the play state at Stop;
        /// Play must be called to start.
        /// </summary>
        public virtual void Start() //Clean up previous game status.
        {
            _elapsed = 0;
            LoadAI();
            play_state = PlayState.Stop;
            NewAction(0);
        }
        public virtual void Play()
        {
            play_state = PlayState.Playing;
            NewAction(1);
        }
        /// <summary>
        /// Also resets _elapsed, so the clock sensor and GetTime restart from 0 with each new
        /// action.
        /// </summary>
        public virtual void NewAction(int ActionID) //Signal AI with new action.
        {
            _elapsed = 0;
            _MyActionID = ActionID;
            _AILoader.SetGameID(ActionID);
        }
        /// <summary>
        /// _elapsed is also advanced by UpdateCompassAndTiltSensors and overwritten by ExeAI.
        /// </summary>
        public virtual void SetTime(int time)
        {
            _elapsed = time;
        }
        public virtual double GetTime()
        {
            return _elapsed;
        }
        public virtual string GetDebugInfo()
        {
            return _AILoader.GetDebugInfo();
        }
        /// <summary>
        /// Order matters. The game ID and time are set first. The sensors are packed (from history
        /// if delay &gt; 0). The opponent is updated. If packing succeeded, image results (when
        /// _CS_Cat &gt; 1) and the sensor array go to the AI. The AI's command is then applied
        /// whether or not packing succeeded. Any exception is shown in a message box and the step
        /// ends.
        /// </summary>
        public virtual void ExeAI(int time, int delay, int GameID) //main function for AI execution
        {
            try
            {
                _AILoader.SetGameID(GameID);
                _elapsed = time;
                Int32[] data = new Int32[_SensorPara_Num];
                bool res = GetSensorData(ref data, time, delay);
                UpdateInfo_ForOppoRob_inner();
                if (res)
                {
                    if (_CS_Cat > 1) _AILoader.SetImgProcResults(ImgProc_Results);
                    _AILoader.SetSensorData(data);
                    int x = 0, y = 0, number = 0;
                    _AILoader.gGetSuperObj(ref x, ref y, ref number);
                }

                SetActuatorCommand(SpeedRatio);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Passes through the loader's value unchanged.
        /// </summary>
        public virtual int GetTeleport()
        {
            return _AILoader.gGetTeleport();
        }
        #endregion
        #region Entities and Update
        /// <summary>
        /// Child sensor entities; each stays null when its component is absent, and the update
        /// methods skip null ones.
        /// </summary>
        CLR_IREntity _UltraSonic_1, _UltraSonic_2, _UltraSonic_3, _UltraSonic_4;
        SimulationEngine.SonarEntity _SonarEntity1;

        /// <summary>
        /// Built by CreateLED or rebound by GetChidren; a null LED is skipped wherever it is used.
        /// </summary>
        protected LED_Light _LED1, _LED2, _LED3, _LED4;
        LED_Light _LED_Team;
        /// <summary>
        /// Color sensor cameras; each _bRGBSensor flag is true when the matching _BLUE component
        /// exists, which switches that sensor to three-channel output.
        /// </summary>
        CameraEntity _ColorSensor_1, _ColorSensor_2, _ColorSensor_3, _ColorSensor_4;
        bool _bRGBSensor1 = false, _bRGBSensor2 = false, _bRGBSensor3 = false, _bRGBSensor4 = false;
        /// <summary>
        /// Eye points of color sensors 1 and 2, refreshed by UpdateColorSensors and read by
        /// SetRecPos.
        /// </summary>
        private xna.Vector3 _CS_Pos1;
        private xna.Vector3 _CS_Pos2;
        /// <summary>
        /// Created in Initialize. Camera capture replies are handled on taskQueue, so the handlers
        /// write _SensorValues after the capture call has returned, not within it.
        /// </summary>
        private Dispatcher dispatcher;
        private DispatcherQueue taskQueue;

        /// <summary>
        /// Returns null when the base component is absent, and in that case bRGB is left unchanged.
        /// Otherwise it builds a 16 by 16 real-time camera at the component's pose, so each reading
        /// averages 256 pixels. The name is the component name plus "--" and a GUID, the form
        /// GetChidren matches on.
        /// </summary>
        private SimulationEngine.CameraEntity CreateColorSensor(COMPONENT_ENUM cn, COMPONENT_ENUM cn1, ref bool bRGB)
        {
            RE_Component CS = DIY_Helper.FindComponent(_re_interface, cn);
            RE_Component CS1 = DIY_Helper.FindComponent(_re_interface, cn1);
            if (CS == null) return null;
            if (CS1 == null) bRGB = false;
            else bRGB = true;

            SimulationEngine.CameraEntity _cE = new SimulationEngine.CameraEntity(16, 16, 0.18849556f);
            _cE.State.Name = cn.ToString() + "--" + Guid.NewGuid();
            // In CompetitionType 1 the sensor is moved to X 0 and Z 0.032 at its original height;
            // the new position is written into CS.Sensor before the pose is built.
            if (_CompetitionType == 1) CS.Sensor.Position = new Vector3(0, CS.Sensor.Position.Y, 0.032f);
            _cE.State.Pose = DIY_Helper.GetPose(CS.Sensor.Position, CS.Sensor.Orientation); 
            _cE.Near = 0.002f;
            _cE.Far = 20f;
            _cE.IsRealTimeCamera = true;
            InsertEntity(_cE);
            return _cE;
        }
        /// <summary>
        /// Returns null when the component is absent. Sphere radius and offset depend on
        /// bIsCoSpaceLED and on whether this is the team LED. The LED starts with color 1 and is
        /// placed at the component's sensor position.
        /// </summary>
        private LED_Light CreateLED(COMPONENT_ENUM cn, bool IsTeamLED)
        {
            RE_Component LED_Com = DIY_Helper.FindComponent(_re_interface, cn);
            if (LED_Com == null) return null;
            SphereShapeProperties ssp;
            if (bIsCoSpaceLED)
            {
                if (IsTeamLED) ssp = new SphereShapeProperties(0.01f, new Pose(new Vector3(0, 0, 0)), 0.01f);
                else ssp = new SphereShapeProperties(0.01f, new Pose(new Vector3(0, 0, -0.02f)), 0.03f);
            }
            else
            {
                if (IsTeamLED) ssp = new SphereShapeProperties(0.01f, new Pose(new Vector3(0, 0, 0)), 0.022f);
                else ssp = new SphereShapeProperties(0.01f, new Pose(new Vector3(0, 0, -0.01f)), 0.016f);
            }
            SphereShape shape = new SphereShape(ssp);
            LED_Light led = new LED_Light(shape, LED_Com.Sensor.Position);
            led.color = 1;
            led.State.Name = cn.ToString() + "--" + Guid.NewGuid();
            InsertEntity(led);
            return led;
        }
        /// <summary>
        /// Returns null when the component is absent. The sensor's Y orientation is turned by 180
        /// degrees and written back to the component before the pose is built, and a small box of
        /// 0.04 by 0.024 by 0.004 represents the sensor body.
        /// </summary>
        private CLR_IREntity CreateUltraSonic(COMPONENT_ENUM cn)
        {
            RE_Component US = DIY_Helper.FindComponent(_re_interface, cn);
            if (US == null) return null; 
            US.Sensor.Orientation = new Vector3(US.Sensor.Orientation.X, US.Sensor.Orientation.Y + 180, US.Sensor.Orientation.Z);
            Pose pos = DIY_Helper.GetPose(US.Sensor.Position, US.Sensor.Orientation);

            CLR_IREntity _LRF_Entity = new CLR_IREntity(pos);
            BoxShapeProperties cbp = new BoxShapeProperties("SickLRF", 0.01f, pos, new Vector3(0.04f, 0.024f, 0.004f));
            cbp.Material = new Microsoft.Robotics.Simulation.Physics.MaterialProperties("LRF_CASE_I" + Guid.NewGuid(), 0.5f, 0.5f, 1.0f);
            _LRF_Entity.LaserBox = new Microsoft.Robotics.Simulation.Physics.BoxShape(cbp);

            xna.Matrix mx = xna.Matrix.CreateFromQuaternion(Microsoft.Robotics.Simulation.Engine.TypeConversion.ToXNA(pos.Orientation));
            // The ray starts just outside the box face: half the box depth plus 0.001 along local
            // -Z, rotated by the sensor orientation and then added to the sensor position. With
            // depth 0.004, the local offset is (0, 0, -0.003).
            xna.Vector3 to = xna.Vector3.Transform(Microsoft.Robotics.Simulation.Engine.TypeConversion.ToXNA(new Vector3(0, 0, -cbp.Dimensions.Z / 2 - 0.001f)), mx);
            _LRF_Entity.RayOffset = Microsoft.Robotics.Simulation.Engine.TypeConversion.FromXNA(to);
            _LRF_Entity.RayOffset = _LRF_Entity.RayOffset + pos.Position;
            _LRF_Entity.State.Name = cn.ToString() + "--" + Guid.NewGuid();

            InsertEntity(_LRF_Entity);
            // Only the first ultrasonic sensor also gets a SonarEntity at the same pose.
            if (cn == COMPONENT_ENUM.ULTRA_SONIC_SENSOR)
            {
                _SonarEntity1 = new SimulationEngine.SonarEntity(pos, 0.05f, 2, 0.8f);
                _SonarEntity1.State.Name = "Sonar--" + Guid.NewGuid();
                InsertEntity(_SonarEntity1); 
            }
            return _LRF_Entity;
        }
        /// <summary>
        /// Builds the children in a fixed order; the color sensor 1 camera exists only in
        /// CompetitionType 0. It then rebuilds the component flags and counts the components in
        /// LEFT_WHEEL..LA_ROT as actuators and those in ULTRA_SONIC_SENSOR..CLOCK_SENSOR as
        /// sensors. The "&gt;= X - 1" style tests are inclusive ranges. These counts size the
        /// arrays exchanged with the AI.
        /// </summary>
        private void CreateChidren()
        {
            if (bDriverCam) CreateDriveCam();
            if (_CompetitionType == 0)
                _ColorSensor_1 = CreateColorSensor(COMPONENT_ENUM.COLOR_SENSOR_1, COMPONENT_ENUM.COLOR_SENSOR_1_BLUE, ref _bRGBSensor1);
            _ColorSensor_2 = CreateColorSensor(COMPONENT_ENUM.COLOR_SENSOR_2, COMPONENT_ENUM.COLOR_SENSOR_2_BLUE, ref _bRGBSensor2); 
            _ColorSensor_3 = CreateColorSensor(COMPONENT_ENUM.COLOR_SENSOR_3, COMPONENT_ENUM.COLOR_SENSOR_3_BLUE, ref _bRGBSensor3);
            _ColorSensor_4 = CreateColorSensor(COMPONENT_ENUM.COLOR_SENSOR_4, COMPONENT_ENUM.COLOR_SENSOR_4_BLUE, ref _bRGBSensor4);
            _UltraSonic_1 = CreateUltraSonic(COMPONENT_ENUM.ULTRA_SONIC_SENSOR);
            _UltraSonic_2 = CreateUltraSonic(COMPONENT_ENUM.ULTRA_SONIC_SENSOR_1);
            _UltraSonic_3 = CreateUltraSonic(COMPONENT_ENUM.ULTRA_SONIC_SENSOR_2);
            _UltraSonic_4 = CreateUltraSonic(COMPONENT_ENUM.ULTRA_SONIC_SENSOR_3);
            _LED1 = CreateLED(COMPONENT_ENUM.LED_LIGHT, false);
            _LED2 = CreateLED(COMPONENT_ENUM.LED_LIGHT_GREEN, false);
            _LED3 = CreateLED(COMPONENT_ENUM.LED_LIGHT_RED, false);
            _LED4 = CreateLED(COMPONENT_ENUM.LED_LIGHT_BLUE, false);
            _LED_Team = CreateLED(COMPONENT_ENUM.LED_LIGHT_TEAM, true);
            // _bComponent has CLOCK_SENSOR + 1 entries, so every component in the interface must
            // have an enum value no greater than CLOCK_SENSOR for the flag write below.
            for(int i=0; i<(int)(COMPONENT_ENUM.CLOCK_SENSOR)+1; i++)
                _bComponent[i] = false;
            _SensorPara_Num = 0;
            _ActuatorPara_Num = 0;
            foreach (RE_Component com in _re_interface.Components)
            {
                if ((int)(com.Component) > (int)COMPONENT_ENUM.LEFT_WHEEL - 1 &&
                    (int)(com.Component) < (int)(COMPONENT_ENUM.LA_ROT) + 1) _ActuatorPara_Num++;
                if ((int)(com.Component) > (int)(COMPONENT_ENUM.ULTRA_SONIC_SENSOR) - 1 &&
                    (int)(com.Component) < (int)(COMPONENT_ENUM.CLOCK_SENSOR) + 1) _SensorPara_Num++;
                _bComponent[(int)(com.Component)] = true;
            }

        }
        /// <summary>
        /// Rebinds child entities by name after Initialize, for example when the parameterless
        /// constructor was used. The first ultrasonic sensor and LED_LIGHT are matched with
        /// StartsWith on the name plus "--" because the names of their numbered and colored
        /// siblings also contain that text; the rest use Contains. Front camera and sonar names
        /// match no branch here.
        /// </summary>
        private void GetChidren()
        {
            foreach (VisualEntity v in Children)
            {
                if (v.State.Name.StartsWith(COMPONENT_ENUM.ULTRA_SONIC_SENSOR.ToString() + "--")) _UltraSonic_1 = (CLR_IREntity)v;
                else if (v.State.Name.Contains(COMPONENT_ENUM.ULTRA_SONIC_SENSOR_1.ToString())) _UltraSonic_2 = (CLR_IREntity)v;
                else if (v.State.Name.Contains(COMPONENT_ENUM.ULTRA_SONIC_SENSOR_2.ToString())) _UltraSonic_3 = (CLR_IREntity)v;
                else if (v.State.Name.Contains(COMPONENT_ENUM.ULTRA_SONIC_SENSOR_3.ToString())) _UltraSonic_4 = (CLR_IREntity)v;
                
                else if (v.State.Name.StartsWith(COMPONENT_ENUM.LED_LIGHT.ToString() + "--")) _LED1 = (LED_Light)v;
                else if (v.State.Name.Contains(COMPONENT_ENUM.LED_LIGHT_GREEN.ToString())) _LED2 = (LED_Light)v;
                else if (v.State.Name.Contains(COMPONENT_ENUM.LED_LIGHT_RED.ToString())) _LED3 = (LED_Light)v;
                else if (v.State.Name.Contains(COMPONENT_ENUM.LED_LIGHT_BLUE.ToString())) _LED4 = (LED_Light)v;
                else if (v.State.Name.Contains(COMPONENT_ENUM.LED_LIGHT_TEAM.ToString())) _LED_Team= (LED_Light)v;

                else if (v.State.Name.Contains(COMPONENT_ENUM.COLOR_SENSOR_1.ToString())) _ColorSensor_1 = (CameraEntity)v;
                else if (v.State.Name.Contains(COMPONENT_ENUM.COLOR_SENSOR_2.ToString())) _ColorSensor_2 = (CameraEntity)v;
                else if (v.State.Name.Contains(COMPONENT_ENUM.COLOR_SENSOR_3.ToString())) _ColorSensor_3 = (CameraEntity)v;
                else if (v.State.Name.Contains(COMPONENT_ENUM.COLOR_SENSOR_4.ToString())) _ColorSensor_4 = (CameraEntity)v;
            }
        }

        /// <summary>
        /// Accumulated frame real time; its integer part is written into the CLOCK_SENSOR slot.
        /// </summary>
        private double _elapsed = 0;
        /// <summary>
        /// Accumulated frame time that UpdateSensors compares against 0.06 before refreshing the
        /// sensors.
        /// </summary>
        private float _elapsedAfterLastScan = 0;

        /// <summary>
        /// Frame counter for Update; every 16th frame calls GetGameID on the loader.
        /// </summary>
        private int DLL_i = 0;
        
        /// <summary>
        /// Locks the bitmap as 32-bit ARGB and copies imageDest.Length ints from it; any exception
        /// is ignored, so imageDest should be sized to the bitmap's pixel count by the caller.
        /// </summary>
        public void CopyBitmapToBytes(Bitmap bmp, int[] imageDest)
        {
            try
            {
                BitmapData bmpData = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, imageDest, 0, imageDest.Length);
                bmp.UnlockBits(bmpData);
            }
            catch
            { }


        }
        /// <summary>
        /// When true, each front camera frame is also copied into FrontCamBMP.
        /// </summary>
        public bool bShowFrontCam = false;
        /// <summary>
        /// Selects which of the two RGB reporting modes UpdateSingleColorSensor uses for
        /// three-channel sensors.
        /// </summary>
        public bool bRGBRealBot = true;
        /// <summary>
        /// Starts an asynchronous capture; the handler averages each channel over all pixels and
        /// writes the slots later on taskQueue. Single-channel sensors get the mean of the three
        /// averages in ComID1. Three-channel sensors get the red, green and blue averages in
        /// ComID1, ComID2 and ComID3, except that with bRGBRealBot false ComID1 gets the gray mean.
        /// Example: all pixels 0x00204060 give averages 32, 64, 96, and a gray value of 64.
        /// </summary>
        private void UpdateSingleColorSensor(CameraEntity cs, bool bRGB, int ComID1, int ComID2, int ComID3)
        {
            string error_string;
            if (cs == null) return;
            try
            {
                PortSet<int[], Exception> imageResults = new PortSet<int[], Exception>();
                cs.CaptureScene(imageResults);
                double averageR = 0;
                double averageG = 0;
                double averageB = 0;
                // Choice runs one handler, either for the pixel array or for the exception; the
                // exception text is kept only in a local.
                Arbiter.Activate(taskQueue, Arbiter.Choice(imageResults,
                                    delegate(int[] bmp)
                                    {
                                        if (bmp != null)
                                        {
                                            for (int i = 0; i < bmp.Length; i++)
                                            {
                                                int pixel = bmp[i];
                                                int r = (pixel & 0x00ff0000) >> 16;
                                                int g = (pixel & 0x0000ff00) >> 8;
                                                int b = (pixel & 0x000000ff);
                                                averageR += r;
                                                averageG += g;
                                                averageB += b;
                                            }
                                            averageR /= bmp.Length;
                                            averageG /= bmp.Length;
                                            averageB /= bmp.Length;

                                            if (bRGB)
                                            {
                                                if (!bRGBRealBot)
                                                {
                                                    averageR = (int)((averageR + averageG + averageB) / 3.0f);
                                                    _SensorValues[ComID1] = (int)(averageR);
                                                    _SensorValues[ComID2] = (int)(averageG);
                                                    _SensorValues[ComID3] = (int)(averageB);
                                                }
                                                else 
                                                {
                                                    _SensorValues[ComID1] = (int)(averageR);
                                                    _SensorValues[ComID2] = (int)(averageG);
                                                    _SensorValues[ComID3] = (int)(averageB);
                                                }
                                            }
                                            else _SensorValues[ComID1] = (int)((averageR + averageG + averageB) / 3.0f);                 
                                        }
                                    },
                                      delegate(Exception ex)
                                      {
                                          error_string = ex.ToString();
                                      }
                              )
                        );
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Also copies the eye points of sensors 1 and 2 for SetRecPos; sensors 3 and 4 have no
        /// tracked position.
        /// </summary>
        private void UpdateColorSensors(FrameUpdate update)
        {
            if (_ColorSensor_1 != null)
            {
                UpdateSingleColorSensor(_ColorSensor_1, _bRGBSensor1, (int)(COMPONENT_ENUM.COLOR_SENSOR_1),
                    (int)(COMPONENT_ENUM.COLOR_SENSOR_1_RED), (int)(COMPONENT_ENUM.COLOR_SENSOR_1_BLUE));
                _CS_Pos1 = _ColorSensor_1.Eye;
            }
            if (_ColorSensor_2 != null)
            {
                UpdateSingleColorSensor(_ColorSensor_2, _bRGBSensor2, (int)(COMPONENT_ENUM.COLOR_SENSOR_2),
                    (int)(COMPONENT_ENUM.COLOR_SENSOR_2_RED), (int)(COMPONENT_ENUM.COLOR_SENSOR_2_BLUE));
                _CS_Pos2 = _ColorSensor_2.Eye;
            }
            if (_ColorSensor_3 != null) UpdateSingleColorSensor(_ColorSensor_3, _bRGBSensor3, (int)(COMPONENT_ENUM.COLOR_SENSOR_3),
                (int)(COMPONENT_ENUM.COLOR_SENSOR_3_RED), (int)(COMPONENT_ENUM.COLOR_SENSOR_3_BLUE));
            if (_ColorSensor_4 != null) UpdateSingleColorSensor(_ColorSensor_4, _bRGBSensor4, (int)(COMPONENT_ENUM.COLOR_SENSOR_4),
                (int)(COMPONENT_ENUM.COLOR_SENSOR_4_RED), (int)(COMPONENT_ENUM.COLOR_SENSOR_4_BLUE));
        }
        /// <summary>
        /// Distance is scaled by 100 and truncated; for example, 0.237 becomes 23.
        /// </summary>
        private void UpdateUltraSonicSensors(FrameUpdate update)
        {
            if (_UltraSonic_1 != null)
            {
                _SensorValues[(int)(COMPONENT_ENUM.ULTRA_SONIC_SENSOR)] = (int)(_UltraSonic_1.Distance * 100);
            }
            if (_UltraSonic_2 != null) _SensorValues[(int)(COMPONENT_ENUM.ULTRA_SONIC_SENSOR_1)] = (int)(_UltraSonic_2.Distance * 100);
            if (_UltraSonic_3 != null) _SensorValues[(int)(COMPONENT_ENUM.ULTRA_SONIC_SENSOR_2)] = (int)(_UltraSonic_3.Distance * 100);
            if (_UltraSonic_4 != null) _SensorValues[(int)(COMPONENT_ENUM.ULTRA_SONIC_SENSOR_3)] = (int)(_UltraSonic_4.Distance * 100);
        }
        public void SetFieldOffset(xna.Vector3 offset) { FieldOffset = offset; }
        /// <summary>
        /// Default field origin used by GonvertTo_PositionOnField until SetFieldOffset replaces it.
        /// </summary>
        private xna.Vector3 FieldOffset = new xna.Vector3(-5, 0, -5);
        /// <summary>
        /// X is mirrored about the offset and Z shifted, both scaled by 100; Y is returned
        /// unchanged. With the default offset, world (-6.5, y, -2) gives X = (-5 + 6.5) * 100 = 150
        /// and Z = (-2 + 5) * 100 = 300.
        /// </summary>
        public xna.Vector3 GonvertTo_PositionOnField(xna.Vector3 pos)
        {
            pos.X = (FieldOffset.X - pos.X) * 100;
            pos.Z = (pos.Z - FieldOffset.Z) * 100;
            return pos;
        }
        private bool _UpdatePosition = true;
        public void SetAIPoseUpdate(bool value)
        {
            _UpdatePosition = value;
        }
        /// <summary>
        /// Clamps both field coordinates to 0..999 and then truncates; for example, X 1234.5
        /// becomes 999 and -3 becomes 0. When updates are off or the robot is in the blind area it
        /// reports 0,0, which looks the same as a robot in the field corner.
        /// </summary>
        public void UpdateGPSSensor()
        { 
            if (_UpdatePosition && !bInBlindArea)
            {
                xna.Vector3 pos = GonvertTo_PositionOnField(Position);
                pos.X = pos.X < 0 ? 0 : pos.X > 999 ? 999 : pos.X;
                pos.Z = pos.Z < 0 ? 0 : pos.Z > 999 ? 999 : pos.Z;
                _SensorValues[(int)COMPONENT_ENUM.POSITION_SENSOR] = (int)pos.X;
                _SensorValues[(int)COMPONENT_ENUM.POSITION_SENSOR + 1] = (int)pos.Z;
            }
            else 
            {
                _SensorValues[(int)COMPONENT_ENUM.POSITION_SENSOR] = 0;
                _SensorValues[(int)COMPONENT_ENUM.POSITION_SENSOR + 1] = 0;
            }
        }
        /// <summary>
        /// Adding 720 before the modulo maps rotation values from -720 upward into 0..359. For
        /// example, -90 gives 630 % 360 = 270 and 450 gives 1170 % 360 = 90. The int cast applies
        /// to the sum, before the modulo.
        /// </summary>
        private void UpdateCompassAndTiltSensors(FrameUpdate update)
        {
            _elapsed += update.ElapsedRealTime;
            _SensorValues[(int)COMPONENT_ENUM.CLOCK_SENSOR] = (int)_elapsed;

            _SensorValues[(int)COMPONENT_ENUM.COMPASS_SENSOR] = (int)(Rotation.Y + 720) % 360;
            _SensorValues[(int)COMPONENT_ENUM.ACCEL_SENSOR] = (int)(Rotation.X + 720) % 360;
            _SensorValues[(int)COMPONENT_ENUM.ACCEL_SENSOR + 1] = (int)(Rotation.Z + 720) % 360;
        }
        /// <summary>
        /// The slot refresh waits until the accumulated time exceeds 0.06, but the history shift
        /// below runs on every call. Row 0 takes the current slots and row k ends up holding the
        /// slots from k calls ago, which is what delayed GetSensorData reads.
        /// </summary>
        private void UpdateSensors(FrameUpdate update)
        {
            _elapsedAfterLastScan += (float)update.ElapsedTime;
            if (_elapsedAfterLastScan > 0.06f)
            {
                UpdateUltraSonicSensors(update);
                UpdateColorSensors(update);
                // The front camera is captured only when _CS_Cat is above 1, matching the
                // image-result hand-off in ExeAI.
                if (_CS_Cat > 1) UpdateFrontCamera(FrontCamEntity);
                UpdateCompassAndTiltSensors(update);
                Int32[] data = new Int32[_SensorPara_Num];
                bool res = GetSensorData(ref data);
                UpdateGPSSensor();
            }
            for (int i = 0; i < (int)(COMPONENT_ENUM.CLOCK_SENSOR) + 1; i++)
            {
                _SensorValuesRecord[9, i] = _SensorValuesRecord[8, i];
                _SensorValuesRecord[8, i] = _SensorValuesRecord[7, i];
                _SensorValuesRecord[7, i] = _SensorValuesRecord[6, i];
                _SensorValuesRecord[6, i] = _SensorValuesRecord[5, i];
                _SensorValuesRecord[5, i] = _SensorValuesRecord[4, i];
                _SensorValuesRecord[4, i] = _SensorValuesRecord[3, i];
                _SensorValuesRecord[3, i] = _SensorValuesRecord[2, i];
                _SensorValuesRecord[2, i] = _SensorValuesRecord[1, i];
                _SensorValuesRecord[1, i] = _SensorValuesRecord[0, i];
                _SensorValuesRecord[0, i] = _SensorValues[i];
            }
        }
        /// <summary>
        /// Returns the component description this robot was built from.
        /// </summary>
        public RE_Interface Get_RE_Interface()
        {
            return _re_interface;
        }
        /// <summary>
        /// Frame rate measurement state for the Team 1 robot.
        /// </summary>
        DateTime Frame_StartTime = DateTime.Now;
        int Frame_Total = 0;
        float Frame_PerSec = 1;
        /// <summary>
        /// Order per frame: record the current pose, update frame rate statistics, run base
        /// physics, refresh sensors, apply any pending pose replacement, then tick the game ID
        /// counter. Any exception is swallowed, which ends the frame's remaining steps.
        /// </summary>
        public override void Update(FrameUpdate update)
        {
            try
            {
                
                SetRecPos(ref RulePos_Current);
                if (Team == 1)
                {
                    // Timing starts at frame 100 and is read at frame 300, covering 200 frames;
                    // for example, 200 frames over 25 seconds gives 8, which is below 10 and shows
                    // the warning. Frame_Total keeps counting past 300, so the check fires once.
                    if (Frame_Total == 100) Frame_StartTime = System.DateTime.Now;
                    Frame_Total++;
                    if (Frame_Total == 300)
                    {
                        Frame_PerSec = 200f / (float)((System.DateTime.Now - Frame_StartTime).TotalSeconds);
                        if (Frame_PerSec < 10)
                            System.Windows.Forms.MessageBox.Show("Your PC's average frame rate is  " + Frame_PerSec +
                                " fr/sec.\r\nThe simulator perferomance may be affected if frame rate is below 10.\r\nThe FPS can also " +
                              "be viewed by slecting 'View->Status bar' in the 'Microsoft Visual Simulation Enviroment' menu.");
                    }
                }
                base.Update(update);
                #region Update Sensors
                UpdateSensors(update);
                #endregion
                #region Update the redicted pose from outside
                // The replacement is applied after the sensor refresh, so this frame's sensor
                // values still reflect the old pose.
                if (_bRepalce)
                {
                    Position = _newPosition;
                    Rotation = _newRotation;
                    _bRepalce = false;
                }
                #endregion
                #region Credit Calculation
                DLL_i++;
                if (DLL_i % 16 == 0) _AILoader.GetGameID();

                #endregion
            }
            catch
            { }
        }
        /// <summary>
        /// The dispatcher created in Initialize is disposed before the base entity.
        /// </summary>
        public override void Dispose()
        {
            if (dispatcher != null) dispatcher.Dispose();
            base.Dispose();
        }
        /// <summary>
        /// LoadColorRanges must run before any front camera frame is color-processed, since it
        /// builds the lookup table and allocates the segment and patch objects. The dispatcher
        /// queue is created last, and capture handlers need it.
        /// </summary>
        public override void Initialize(GraphicsDevice device, PhysicsEngine physicsEngine)
        {
            base.Initialize(device, physicsEngine);
            LoadColorRanges();
            GetChidren();

            dispatcher = new Dispatcher();
            taskQueue = new DispatcherQueue("sample queue", dispatcher);
        }
        /// <summary>
        /// Chassis mass, name and box shapes come from the CHASSIS component. If a mesh path is
        /// given, the segments after the one containing "Microsoft Robotics Dev Studio" are
        /// appended to the local entity folder. For example, "A\\Microsoft Robotics Dev
        /// Studio\\media\\bot.obj" becomes the entity folder plus "\\media\\bot.obj". The mesh is
        /// used only if that file exists.
        /// </summary>
        private void InitialBase(Vector3 initialPos)
        {
            RE_Component Com = DIY_Helper.FindComponent(_re_interface, COMPONENT_ENUM.CHASSIS);
            MASS = Com.Linker.Mass;
            State.Name = Com.Component.ToString();
            State.MassDensity.Mass = MASS;
            State.Pose.Position = initialPos;

            chassisShapes = DIY_Helper.GetBoxShapes(Com);
            if (Com.Linker.MeshFilename != null)
            {
                string[] sub = { "\\" };
                string[] path = Com.Linker.MeshFilename.Split(sub, StringSplitOptions.RemoveEmptyEntries);
                bool start = false;
                string target = CSF.Get(CSFolder.Entity);
                for (int j = 0; j < path.Length; j++)
                {
                    if (start) target = target + "\\" + path[j];
                    if (path[j].Contains("Microsoft Robotics Dev Studio")) start = true;
                }
                if (File.Exists(target)) State.Assets.Mesh = target;
            }
            // Mesh rotation, translation and scale are taken from the component only when a mesh
            // file is actually present.
            if (File.Exists(State.Assets.Mesh))
            {
                MeshRotation = Com.Linker.MeshRotation;
                MeshTranslation = Com.Linker.MeshTranslation;
                MeshScale = Com.Linker.MeshScale;
            }

            Com = DIY_Helper.FindComponent(_re_interface, COMPONENT_ENUM.LEFT_WHEEL);
            // The LEFT_WHEEL radius is used unless a nonzero _WheelRadius overrides it.
            DIY_WHEEL_RADIUS = Com.Wheel.radius;
            if(_WheelRadius != 0) DIY_WHEEL_RADIUS = _WheelRadius;
            DIY_WHEEL_MASS = Com.Wheel.Mass;
            WheelMesh = Com.Wheel.MeshFilename;

            // Wheeled robots need LEFT_WHEEL, RIGHT_WHEEL and CASTER_WHEEL components; any other
            // type is treated as omni and needs LEFT, RIGHT, FRONT and BACK wheels. With an
            // override radius, the driven wheels' height is set to that radius so they rest on the
            // ground.
            if (_re_interface.type == RobotType.DIY_WHEELED)
            {
                DIY_Type = RobotType.DIY_WHEELED;
                DIY_LEFT_WHEEL_POSITION = DIY_Helper.FindComponent(_re_interface,
                    COMPONENT_ENUM.LEFT_WHEEL).Wheel.Position;
                DIY_RIGHT_WHEEL_POSITION = DIY_Helper.FindComponent(_re_interface,
                    COMPONENT_ENUM.RIGHT_WHEEL).Wheel.Position;
                DIY_CASTER_WHEEL_POSITION = DIY_Helper.FindComponent(_re_interface,
                    COMPONENT_ENUM.CASTER_WHEEL).Wheel.Position;
                DIY_CASTER_WHEEL_RADIUS = DIY_Helper.FindComponent(_re_interface,
                    COMPONENT_ENUM.CASTER_WHEEL).Wheel.radius;

                if (_WheelRadius != 0)
                {
                    DIY_LEFT_WHEEL_POSITION = new Vector3(DIY_LEFT_WHEEL_POSITION.X, _WheelRadius, DIY_LEFT_WHEEL_POSITION.Z);
                    DIY_RIGHT_WHEEL_POSITION = new Vector3(DIY_RIGHT_WHEEL_POSITION.X, _WheelRadius, DIY_RIGHT_WHEEL_POSITION.Z);
                }
            }
            else
            {
                DIY_Type = RobotType.DIY_OMNI;
                DIY_LEFT_WHEEL_POSITION = DIY_Helper.FindComponent(_re_interface,
                    COMPONENT_ENUM.LEFT_WHEEL).Wheel.Position;
                DIY_RIGHT_WHEEL_POSITION = DIY_Helper.FindComponent(_re_interface,
                    COMPONENT_ENUM.RIGHT_WHEEL).Wheel.Position;
                DIY_FRONT_WHEEL_POSITION = DIY_Helper.FindComponent(_re_interface,
                    COMPONENT_ENUM.FRONT_WHEEL).Wheel.Position;
                DIY_BACK_WHEEL_POSITION = DIY_Helper.FindComponent(_re_interface,
                    COMPONENT_ENUM.BACK_WHEEL).Wheel.Position;

                if (_WheelRadius != 0)
                {
                    DIY_LEFT_WHEEL_POSITION = new Vector3(DIY_LEFT_WHEEL_POSITION.X, _WheelRadius, DIY_LEFT_WHEEL_POSITION.Z);
                    DIY_RIGHT_WHEEL_POSITION = new Vector3(DIY_RIGHT_WHEEL_POSITION.X, _WheelRadius, DIY_RIGHT_WHEEL_POSITION.Z);
                    DIY_FRONT_WHEEL_POSITION = new Vector3(DIY_FRONT_WHEEL_POSITION.X, _WheelRadius, DIY_FRONT_WHEEL_POSITION.Z);
                    DIY_BACK_WHEEL_POSITION = new Vector3(DIY_BACK_WHEEL_POSITION.X, _WheelRadius, DIY_BACK_WHEEL_POSITION.Z);
                }
            }
            // These fields must all be set before ConstructStateMembers, which builds the base
            // robot's state from them.
            SpeedScaling = 2.4f;

            ConstructStateMembers();
        }
        /// <summary>
        /// Builds nothing; child entities are found later by GetChidren during Initialize.
        /// </summary>
        public DIY_WheelWithArm_RobotEntity()
        {
        }
        /// <summary>
        /// Every constructor follows the same order: set position and options, store the interface,
        /// then InitialBase and CreateChidren, which read those options.
        /// </summary>
        public DIY_WheelWithArm_RobotEntity(Vector3 position, RE_Interface re_interface)
        {
            Position = new Microsoft.Xna.Framework.Vector3(position.X, position.Y, position.Z);
            _WheelRadius = 0;
            _re_interface = re_interface; 
            InitialBase(position);
            CreateChidren();
        }
        private bool bDriverCam = false;
        /// <summary>
        /// CT and bFrontCam are stored before CreateChidren, which reads them to choose the color
        /// sensors and build the driver camera.
        /// </summary>
        public DIY_WheelWithArm_RobotEntity(int CT, Vector3 position, RE_Interface re_interface, bool bFrontCam)
        {
            Position = new Microsoft.Xna.Framework.Vector3(position.X, position.Y, position.Z);
            CompetitionType = CT;
            bDriverCam = bFrontCam;
            _WheelRadius = 0;
            _re_interface = re_interface;
            InitialBase(position);
            CreateChidren();
        }

        private bool bIsCoSpaceLED = false;
        public bool bTeamLED = false;

        /// <summary>
        /// bCSLED selects the CoSpace LED sizes that CreateLED uses.
        /// </summary>
        public DIY_WheelWithArm_RobotEntity(Vector3 position, RE_Interface re_interface, bool bBNR = false, bool bCSLED = false)
        {
            Position = new Microsoft.Xna.Framework.Vector3(position.X, position.Y, position.Z);
            bBotNRoll = bBNR;
            bIsCoSpaceLED = bCSLED;
            _WheelRadius = 0;
            _re_interface = re_interface;
            InitialBase(position);
            CreateChidren();
        }
        /// <summary>
        /// InitialBase reads _WheelRadius, and in this class InitialBase runs only from the
        /// constructors.
        /// </summary>
        public void SetWheelRadius(float radius)
        {
            _WheelRadius = radius;
        }
        /// <summary>
        /// The radius is clamped to 0.025..0.04; for example, 0.05 becomes 0.04 and 0.01 becomes
        /// 0.025.
        /// </summary>
        public DIY_WheelWithArm_RobotEntity(Vector3 position, RE_Interface re_interface, float WheelRadius)
        {
            Position = new Microsoft.Xna.Framework.Vector3(position.X, position.Y, position.Z);
            _WheelRadius = WheelRadius;
            if (_WheelRadius < 0.025) _WheelRadius = 0.025f;
            if (_WheelRadius > 0.04) _WheelRadius = 0.04f;
            _re_interface = re_interface;
            InitialBase(position);
            CreateChidren();
        }
        #endregion
        #region Local Vars
        /// <summary>
        /// One slot per COMPONENT_ENUM value up to CLOCK_SENSOR. POSITION_SENSOR + 1 and
        /// ACCEL_SENSOR + 1 are used as second slots, so every index used must stay at or below
        /// CLOCK_SENSOR.
        /// </summary>
        protected int[] _SensorValues = new int[(int)COMPONENT_ENUM.CLOCK_SENSOR + 1];
        /// <summary>
        /// Ten rows of slot history shifted by UpdateSensors; the delay argument to GetSensorData
        /// selects a row.
        /// </summary>
        int[,] _SensorValuesRecord = new int[10, (int)COMPONENT_ENUM.CLOCK_SENSOR + 1];
        RE_Interface _re_interface = null;
        /// <summary>
        /// Presence flag per component slot, rebuilt by CreateChidren and consulted when packing
        /// sensors and unpacking actuators.
        /// </summary>
        bool[] _bComponent = new bool[(int)COMPONENT_ENUM.CLOCK_SENSOR + 1];
        int _SensorPara_Num = 0;
        int _ActuatorPara_Num = 0;
        string _nickname;
        float _WheelRadius = 0;

        /// <summary>
        /// Exposes the flag array itself, so changes through this property affect packing directly.
        /// </summary>
        [DataMember,Browsable(false)]
        public bool[] bComponent { get { return _bComponent; } set { _bComponent = value; } }
        [DataMember, ReadOnly(true)]
        public int SensorPara_Num { get { return _SensorPara_Num; } set { _SensorPara_Num = value; } }
        [DataMember, ReadOnly(true)]
        public int ActuatorPara_Num { get { return _ActuatorPara_Num; } set { _ActuatorPara_Num = value; } }
        [DataMember, ReadOnly(true)]
        public string nickname { get { return _nickname; } set { _nickname = value; } }
        /// <summary>
        /// Prefers the nickname, then the entity name, then the base text.
        /// </summary>
        public override string ToString()
        {
            if (_nickname != null) return _nickname;
            else if (EntityState.Name != null) return EntityState.Name;
            else return base.ToString();
        }
        #region Credit Calculation
        /// <summary>
        /// Pending pose from ReplaceMyPose, applied in Update while _bRepalce is set.
        /// </summary>
        private xna.Vector3 _newPosition;
        private xna.Vector3 _newRotation;
        #endregion
        #region ForFrontCam
        /// <summary>
        /// When true, CopyToBMP recolors each frame in place through the lookup table and runs
        /// patch detection before copying it.
        /// </summary>
        public bool bColorCodedImage = false;
        /// <summary>
        /// Reused 320 by 240 backing bitmap; CopyToBMP clones it into FrontCamBMP after each copy.
        /// </summary>
        System.Drawing.Bitmap BMP = new System.Drawing.Bitmap(320, 240, PixelFormat.Format24bppRgb);
        CameraEntity FrontCamEntity = null;
        /// <summary>
        /// A 320 by 240 real-time camera 0.16 above the robot origin, turned 180 degrees about Y
        /// and tilted by 24. As an attached child it moves with the robot.
        /// </summary>
        private void CreateDriveCam()
        {
            FrontCamEntity = new CameraEntity(320, 240, 0.733038285f);
            FrontCamEntity.State.Name = "FrontCam--" + Guid.NewGuid();
            FrontCamEntity.State.Pose = DIY_Helper.GetPose(new Vector3(0, 0.16f, 0), new Vector3(24, 180, 0));
            FrontCamEntity.Near = 0.02f;
            FrontCamEntity.Far = 30.0f;
            FrontCamEntity.IsRealTimeCamera = true;
            FrontCamEntity.CameraModel = CameraEntity.CameraModelType.AttachedChild;
            InsertEntity(FrontCamEntity);
        }
        /// <summary>
        /// Filled by the loader's image processing on each front camera frame and passed to the AI
        /// by ExeAI when _CS_Cat is above 1.
        /// </summary>
        int[] ImgProc_Results = new int[32 * 4];
        public bool bRGBColorSpace = false;
        /// <summary>
        /// Asynchronous like the color sensors: the handler on taskQueue runs the AI's image
        /// processing and, if enabled, copies the frame into FrontCamBMP.
        /// </summary>
        private void UpdateFrontCamera(CameraEntity cs)
        {
            string error_string;
            if (cs == null) return;
            try
            {
                PortSet<int[], Exception> imageResults = new PortSet<int[], Exception>();
                cs.CaptureScene(imageResults);
                Arbiter.Activate(taskQueue, Arbiter.Choice(imageResults,
                                    delegate(int[] bmp)
                                    {
                                        if (bmp != null)
                                        {
                                            _AILoader.gImageProcess(bmp, ImgProc_Results);
                                            if (bShowFrontCam) CopyToBMP(bmp);
                                        }
                                    },
                                      delegate(Exception ex)
                                      {
                                          error_string = ex.ToString();
                                      }
                              )
                        );
            }
            catch (Exception ex)
            {
            }
        }
        public Bitmap FrontCamBMP = null;
        /// <summary>
        /// The locked area is 320 by 0xf0 (240) pixels, and the data must have 76800 entries when
        /// bColorCodedImage is set because ColorImage reads that many. The clone gives callers a
        /// separate bitmap each frame while BMP is reused.
        /// </summary>
        private void CopyToBMP(int[] FrontCamBMPData)
        {
            if (FrontCamBMPData == null) return;
            if (bColorCodedImage)
            {
                ColorImage(FrontCamBMPData);
                GetColorPatchs();
                GetObjectsInPics();
            }
            BitmapData bmpData = BMP.LockBits(new System.Drawing.Rectangle(0, 0, 320, 0xf0), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            System.Runtime.InteropServices.Marshal.Copy(FrontCamBMPData, 0, bmpData.Scan0, FrontCamBMPData.Length);
            BMP.UnlockBits(bmpData);
            this.FrontCamBMP = (Bitmap)BMP.Clone();
            
        }
        #endregion

        #region ColorProcess in C#
        /// <summary>
        /// Inclusive bounds on three channels, which are H, S and L unless bRGBColorSpace is set,
        /// in which case they are R, G and B. Value receives the packed mean RGB of the cells the
        /// range matched in InitLookupTable.
        /// </summary>
        [Serializable]
        public class ColorRange
        {
            public ColorRange(string name, int min1, int min2, int min3, int max1, int max2, int max3)
            {
                Name = name;
                Min1 = min1;
                Min2 = min2;
                Min3 = min3;
                Max1 = max1;
                Max2 = max2;
                Max3 = max3;
            }
            public ColorRange()
            {
                Name = "";
                Min1 = 0;
                Min2 = 0;
                Min3 = 0;
                Max1 = 0;
                Max2 = 0;
                Max3 = 0;
            }
            public int Min1;
            public int Min2;
            public int Min3;
            public int AMin;
            public int Max1;
            public int Max2;
            public int Max3;
            public int AMax;
            public string Name;
            public int Value;
            /// <summary>
            /// Copies the name and the six bounds only; Value, AMin and AMax are not carried over.
            /// </summary>
            public ColorRange Clone()
            {
                return new ColorRange(Name, Min1, Min2, Min3, Max1, Max2, Max3);
            }
            public override string ToString()
            {
                if (Name == null || Name.Length == 0) return "Color";
                else return Name;
            }
        }

        /// <summary>
        /// Arguments come in b, g, r order. L is (max + min) / 2, S uses the L &lt; 0.5 split, and
        /// hue is folded into [0, 1). Each result is scaled by 256 and capped at 255. Pure red (r
        /// 255, g 0, b 0) gives h 0, s 255 and l 128; pure green gives h 85.
        /// </summary>
        public void RGB2HSI(int b, int g, int r, ref int h, ref int s, ref int l)
        {
            double R, G, B, max = 0, min = 0, delta, H = 0, S, deltaR, L, deltaG, deltaB;
            R = r / 255.0;
            G = g / 255.0;
            B = b / 255.0;
            // On ties, the first of r, g, b in this order is taken as max or min.
            if (r >= g && r >= b) max = R; else if (g >= r && g >= b) max = G; else if (b >= r && b >= g) max = B;
            if (r <= g && r <= b) min = R; else if (g <= r && g <= b) min = G; else if (b <= r && b <= g) min = B;
            delta = max - min;
            L = (max + min) / 2;
            if (delta == 0)
            {
                H = 0;
                S = 0;
            }
            else
            {
                S = (L < 0.5) ? delta / (max + min) : delta / (2 - max - min);
                deltaR = (((max - R) / 6.0 + (delta / 2.0)) / delta);
                deltaG = (((max - G) / 6.0 + (delta / 2.0)) / delta);
                deltaB = (((max - B) / 6.0 + (delta / 2.0)) / delta);

                if (R == max) H = (deltaB - deltaG);
                else if (G == max) H = 1.0 / 3 + deltaR - deltaB;
                else if (B == max) H = 2.0 / 3 + deltaG - deltaR;

                if (H < 0) H += 1;
                if (H >= 1) H -= 1;
            }
            h = (int)(H * 256);
            s = (int)(S * 256);
            l = (int)(L * 256);
            h = h > 255 ? 255 : h;
            s = s > 255 ? 255 : s;
            l = l > 255 ? 255 : l;
        }
        /// <summary>
        /// Fills one byte per cell of a 64 by 64 by 64 grid (1 &lt;&lt; 18 cells) with the index of
        /// the first ColorRange containing the cell's sample color, or with colors.Count when none
        /// does. The index is i * 4096 + j * 64 + h with sample RGB (i &lt;&lt; 2, j &lt;&lt; 2, h
        /// &lt;&lt; 2); for example, i 10, j 20, h 30 gives index 42270 and RGB (40, 80, 120).
        /// Returns early with an empty list.
        /// </summary>
        public void InitLookupTable()
        {
            int R, G, B;
            int H, S, L;
            H = S = L = 0;

            if (colors == null || colors.Count < 1) return;
            int Index, ColorNo, h, i, j;
            Vector4[] V_Res;
            V_Res = new Vector4[colors.Count];
            for (i = 0; i < V_Res.Length; i++) V_Res[i] = new Vector4(0, 0, 0, 0);
            for (i = 0; i < 64; i++)
            {
                for (j = 0; j < 64; j++)
                {
                    for (h = 0; h < 64; h++)
                    {
                        Index = (i * 4096) + (j * 64) + h;
                        R = i << 2;
                        G = j << 2;
                        B = h << 2;
                        // Ranges are tested in HSL unless bRGBColorSpace is set, so the bounds
                        // must be in the matching space.
                        if (bRGBColorSpace == false)
                        {
                            RGB2HSI(B, G, R, ref H, ref S, ref L);
                            R = H; G = S; B = L;
                        }
                        ColorNo = colors.Count;

                        for (int no = 0; no < colors.Count; no++)
                        {
                            if (R >= colors[no].Min1 && R <= colors[no].Max1 &&
                                G >= colors[no].Min2 && G <= colors[no].Max2 &&
                                B >= colors[no].Min3 && B <= colors[no].Max3)
                            {
                                ColorNo = no;
                                break;
                            }
                        }
                        LookUpTable[Index] = (byte)ColorNo;
                        if (ColorNo < colors.Count)
                            V_Res[ColorNo] += new Vector4(i << 2, j << 2, h << 2, 1);
                    }
                }
            }
            // Each range's Value is the mean sample RGB of its cells packed as R << 16 | G << 8 |
            // B; for example, means 40, 80, 120 give 0x285078.
            for (i = 0; i < V_Res.Length; i++)
            {
                R = (int)(V_Res[i].X / V_Res[i].W);
                G = (int)(V_Res[i].Y / V_Res[i].W);
                B = (int)(V_Res[i].Z / V_Res[i].W);
                colors[i].Value = (R << 16) + (G << 8) + B;
            }
        }
        /// <summary>
        /// Keeps the top six bits of each channel to form the same index InitLookupTable uses. For
        /// example, pixel 0x00A0B0C0 gives 40, 44, 48 and index 166704. The class goes to c_img;
        /// the pixel is replaced by the class mean color, or 0x888888 when unmatched. It handles
        /// exactly 76800 pixels.
        /// </summary>
        private void ColorImage(int[] image)
        {
            for (int i = 0; i < 76800; i++)
            {
                int pixel = image[i];
                int r1 = (pixel & 0x00ff0000) >> 18;
                int g1 = (pixel & 0x0000ff00) >> 10;
                int b1 = (pixel & 0x000000ff) >> 2;
                int idx = LookUpTable[(r1 << 12) + (g1 << 6) + b1];
                c_img[i] = (byte)idx;
                if (idx < colors.Count) image[i] = (colors[idx].Value);
                else image[i] = (0x888888);
            }

        }
        /// <summary>
        /// One class byte per 6-6-6 bit color cell, filled by InitLookupTable.
        /// </summary>
        private byte[] LookUpTable = new byte[1 << 18];
        /// <summary>
        /// Class index per pixel of a 320 by 240 frame, row-major, read by the patch scan.
        /// </summary>
        private byte[] c_img = new byte[76800];
        /// <summary>
        /// List order sets both match priority and class index; the count itself serves as the
        /// unmatched class.
        /// </summary>
        public List<ColorRange> colors = new List<ColorRange>();
        /// <summary>
        /// A run of one class on one row: st_x is inclusive, end_x exclusive, index points into cp,
        /// and color is the class, with -1 marking the end-of-row sentinel.
        /// </summary>
        private class ColorSegement
        {
            public int st_x;
            public int end_x;
            public int index;
            public int color;
        }
        /// <summary>
        /// CenterX and CenterY hold sums of pixel x and y until GetObjectsInPics divides them by
        /// total_num; color -1 marks a patch merged into another.
        /// </summary>
        private class ColorPatch
        {
            public int MinX;
            public int MinY;
            public int MaxX;
            public int MaxY;
            public int CenterX;
            public int CenterY;
            public int total_num;
            public int color;

            public int RealX;
            public int RealY;
            public int Area;
        }
        /// <summary>
        /// Patch capacity is 3600; NewColorPatch stops adding once it is full. cpSel receives the
        /// patches that pass the filters.
        /// </summary>
        private ColorPatch[] cp = new ColorPatch[1800 * 2];
        private ColorPatch[] cpSel = new ColorPatch[1000];
        /// <summary>
        /// Two row buffers that swap roles by row parity, so the runs of row y are the previous row
        /// for y + 1 without copying.
        /// </summary>
        private ColorSegement[] curline_cs = new ColorSegement[320];
        private ColorSegement[] preline_cs = new ColorSegement[320];
        private ColorSegement[] preline_csp = null;
        private ColorSegement[] curline_csp = null;
        int total_color_patchs;
        /// <summary>
        /// The x sum of a run is n * (x_st + x_end - 1) / 2 with n = x_end - x_st. For example, a
        /// run from 10 to 14 exclusive gives 4 * 23 / 2 = 46, which is 10 + 11 + 12 + 13. The
        /// product is always even, so the integer division is exact.
        /// </summary>
        void NewColorPatch(int cs_index, int y, int color)
        {
            int x_st = 0;
            int x_end = 0;
            x_st = curline_csp[cs_index].st_x;
            x_end = curline_csp[cs_index].end_x;
            if (total_color_patchs >= 1800 * 2) return;
            cp[total_color_patchs].CenterX = (x_end - x_st) * (x_st + x_end - 1) / 2;
            cp[total_color_patchs].CenterY = y * (x_end - x_st);
            cp[total_color_patchs].total_num = x_end - x_st;
            cp[total_color_patchs].MaxX = x_end - 1;
            cp[total_color_patchs].MaxY = y;
            cp[total_color_patchs].MinX = x_st;
            cp[total_color_patchs].MinY = y;
            cp[total_color_patchs].color = color;
            curline_csp[cs_index].index = total_color_patchs;
            total_color_patchs++;
        }

        /// <summary>
        /// Splits row 0 into runs of one non-background class, opening a new patch for each closed
        /// run. COLOR_FIX is true while scanning background. A run still open at the row's end is
        /// closed at 320. A sentinel at 326 ends the row for MergeColorSegment.
        /// </summary>
        void CP_FirstLine(int background_color)
        {
            bool COLOR_FIX = false;
            int index_m;
            int col_m = c_img[0];
            int cs_index = 0;
            int y = 0;

            total_color_patchs = 0;
            curline_csp = curline_cs;
            preline_csp = preline_cs;

            index_m = col_m;
            if (col_m == background_color) COLOR_FIX = true;
            else
            {
                COLOR_FIX = false;
                curline_cs[cs_index].color = col_m;
                curline_cs[cs_index].st_x = 0;
                curline_cs[cs_index].end_x = -1;
            }

            for (int i = 1; i < 320; i++)
            {
                col_m = c_img[i];

                if (COLOR_FIX)
                {
                    if (col_m == background_color) continue;
                    curline_cs[cs_index].color = col_m;
                    curline_cs[cs_index].st_x = i;
                    curline_cs[cs_index].end_x = -1;
                    index_m = col_m;
                    COLOR_FIX = false;
                }
                else
                {
                    if (index_m == col_m) continue;
                    curline_cs[cs_index].end_x = i;
                    NewColorPatch(cs_index, y, index_m);
                    cs_index++;
                    if (col_m == background_color)
                    {
                        COLOR_FIX = true;
                    }
                    else
                    {
                        curline_cs[cs_index].color = col_m;
                        curline_cs[cs_index].st_x = i;
                        curline_cs[cs_index].end_x = -1;
                        index_m = col_m;
                    }
                }
            }
            if (curline_cs[cs_index].end_x == -1 && !COLOR_FIX)
            {
                curline_cs[cs_index].end_x = 320;
                NewColorPatch(cs_index, y, curline_csp[cs_index].color);
                cs_index++;
            }
            curline_cs[cs_index].end_x = 326;
            curline_cs[cs_index].st_x = 326;
            curline_cs[cs_index].color = -1;
        }
        /// <summary>
        /// Skips previous-row runs ending at or before x_st, then visits those starting before
        /// x_end, which are the ones overlapping this run. The first same-class overlap adds this
        /// run to that patch. A later same-class overlap that belongs to another patch merges that
        /// patch in and marks it -1. With no overlap, a new patch is opened. The 326 sentinel stops
        /// both loops.
        /// </summary>
        void MergeColorSegment(int cs_index, int y)
        {
            int x_st = 0;
            int x_end = 0;
            int color = curline_csp[cs_index].color;
            int index;
            int it;

            x_st = curline_csp[cs_index].st_x;
            x_end = curline_csp[cs_index].end_x;
            curline_csp[cs_index].index = -1;

            int preline_id = 0;
            while (preline_csp[preline_id].end_x <= x_st) preline_id++;

            while (preline_csp[preline_id].st_x < x_end)
            {
                if (preline_csp[preline_id].color == color)
                {
                    if (curline_csp[cs_index].index == -1)
                    {
                        index = preline_csp[preline_id].index;
                        curline_csp[cs_index].index = index;
                        cp[index].CenterX += (x_end - x_st) * (x_st + x_end - 1) / 2;
                        cp[index].CenterY += ((x_end - x_st) * y);
                        cp[index].total_num += (x_end - x_st);
                        if (x_end - 1 > cp[index].MaxX) cp[index].MaxX = x_end - 1;
                        if (x_st < cp[index].MinX) cp[index].MinX = x_st;
                        cp[index].MaxY = y;
                    }
                    else
                    {
                        index = curline_csp[cs_index].index;
                        it = preline_csp[preline_id].index;

                        if (index == it)
                        {
                            preline_id++;
                            continue;
                        }

                        cp[it].color = -1;
                        cp[index].CenterX += cp[it].CenterX;
                        cp[index].CenterY += cp[it].CenterY;
                        cp[index].total_num += cp[it].total_num;
                        if (cp[index].MaxX < cp[it].MaxX) cp[index].MaxX = cp[it].MaxX;
                        if (cp[index].MinX > cp[it].MinX) cp[index].MinX = cp[it].MinX;
                    }
                    preline_id++;
                }
                else preline_id++;
            }
            if (curline_csp[cs_index].index == -1) NewColorPatch(cs_index, y, curline_csp[cs_index].color);
        }

        /// <summary>
        /// Same run splitting as CP_FirstLine, but each closed run is joined to the row above
        /// through MergeColorSegment. Even rows write into curline_cs and odd rows into preline_cs,
        /// so the other buffer always holds row y - 1.
        /// </summary>
        void CP_NextLine(int background_color, int y)
        {
            int off = 320 * y;
            int cs_index = 0;
            int i;
            int index_m;
            int col_m = c_img[off];
            int COLOR_FIX = 0;

            if (y % 2 == 0)
            {
                curline_csp = curline_cs;
                preline_csp = preline_cs;
            }
            else
            {
                curline_csp = preline_cs;
                preline_csp = curline_cs;
            }
            index_m = col_m;
            if (col_m == background_color) COLOR_FIX = 1;
            else
            {
                COLOR_FIX = 0;
                curline_csp[cs_index].color = col_m;
                curline_csp[cs_index].st_x = 0;
                curline_csp[cs_index].end_x = -1;
            }

            for (i = 1; i < 320; i++)
            {
                col_m = c_img[i + off];
                if (COLOR_FIX == 1)
                {
                    if (col_m == background_color) continue;
                    curline_csp[cs_index].color = col_m;
                    curline_csp[cs_index].st_x = i;
                    curline_csp[cs_index].end_x = -1;
                    index_m = col_m;
                    COLOR_FIX = 0;
                }
                else
                {
                    if (index_m == col_m) continue;
                    curline_csp[cs_index].end_x = i;
                    MergeColorSegment(cs_index, y);
                    cs_index++;
                    if (col_m == background_color)
                    {
                        COLOR_FIX = 1;
                    }
                    else
                    {
                        curline_csp[cs_index].color = col_m;
                        curline_csp[cs_index].st_x = i;
                        curline_csp[cs_index].end_x = -1;
                        index_m = col_m;
                    }
                }
            }

            if (curline_csp[cs_index].end_x == -1 && COLOR_FIX == 0)
            {
                curline_csp[cs_index].end_x = 320;
                MergeColorSegment(cs_index, y);
                cs_index++;
            }
            curline_csp[cs_index].end_x = 326;
            curline_csp[cs_index].st_x = 326;
            curline_csp[cs_index].color = -1;
        }
        /// <summary>
        /// The background class is colors.Count, the no-match value from the lookup table, so only
        /// pixels that matched a range form patches; rows 1..239 follow row 0.
        /// </summary>
        void GetColorPatchs()
        {
            CP_FirstLine(colors.Count);
            for (int i = 1; i < 240; i++)
            {
                CP_NextLine(colors.Count, i);
            }
        }
        /// <summary>
        /// Looked up by a patch's clamped row y in GetObjectsInPics to compute RealY and the size
        /// factors.
        /// </summary>
        private float[] Tan_Alpha = new float[]{0.999f, 1.006f, 1.012f, 1.018f, 1.024f, 1.031f, 1.037f, 1.043f, 1.05f, 1.056f, 1.063f, 1.069f,
								1.076f, 1.082f, 1.089f, 1.096f, 1.102f, 1.109f, 1.116f, 1.123f, 1.13f, 1.137f, 1.144f, 1.151f,
								1.158f, 1.165f, 1.172f, 1.18f, 1.187f, 1.194f, 1.202f, 1.209f, 1.217f, 1.225f, 1.232f, 1.24f,
								1.248f, 1.256f, 1.263f, 1.271f, 1.279f, 1.288f, 1.296f, 1.304f, 1.312f, 1.321f, 1.329f, 1.337f,
								1.346f, 1.355f, 1.363f, 1.372f, 1.381f, 1.39f, 1.399f, 1.408f, 1.417f, 1.426f, 1.436f, 1.445f,
								1.455f, 1.464f, 1.474f, 1.483f, 1.493f, 1.503f, 1.513f, 1.523f, 1.533f, 1.544f, 1.554f, 1.565f,
								1.575f, 1.586f, 1.597f, 1.608f, 1.619f, 1.63f, 1.641f, 1.652f, 1.664f, 1.675f, 1.687f, 1.699f,
								1.711f, 1.723f, 1.735f, 1.747f, 1.76f, 1.772f, 1.785f, 1.798f, 1.811f, 1.824f, 1.837f, 1.851f,
								1.864f, 1.878f, 1.892f, 1.906f, 1.92f, 1.935f, 1.949f, 1.964f, 1.979f, 1.994f, 2.01f, 2.025f,
								2.041f, 2.057f, 2.073f, 2.089f, 2.105f, 2.122f, 2.139f, 2.156f, 2.174f, 2.191f, 2.209f, 2.227f,
								2.246f, 2.264f, 2.283f, 2.302f, 2.321f, 2.341f, 2.361f, 2.381f, 2.402f, 2.423f, 2.444f, 2.465f,
								2.487f, 2.509f, 2.532f, 2.554f, 2.578f, 2.601f, 2.625f, 2.649f, 2.674f, 2.699f, 2.725f, 2.751f,
								2.777f, 2.804f, 2.831f, 2.859f, 2.887f, 2.916f, 2.945f, 2.975f, 3.006f, 3.037f, 3.068f, 3.1f,
								3.133f, 3.166f, 3.2f, 3.235f, 3.27f, 3.306f, 3.343f, 3.381f, 3.419f, 3.458f, 3.498f, 3.539f,
								3.581f, 3.624f, 3.667f, 3.712f, 3.758f, 3.805f, 3.852f, 3.901f, 3.951f, 4.003f, 4.055f, 4.109f,
								4.165f, 4.222f, 4.28f, 4.34f, 4.401f, 4.464f, 4.529f, 4.596f, 4.664f, 4.735f, 4.807f, 4.882f,
								4.959f, 5.038f, 5.12f, 5.205f, 5.292f, 5.382f, 5.475f, 5.571f, 5.671f, 5.774f, 5.881f, 5.991f,
								6.106f, 6.225f, 6.349f, 6.478f, 6.612f, 6.751f, 6.896f, 7.048f, 7.206f, 7.371f, 7.544f, 7.725f,
								7.915f, 8.115f, 8.324f, 8.544f, 8.776f, 9.021f, 9.28f, 9.554f, 9.844f, 10.153f, 10.481f, 10.831f,
								11.204f, 11.604f, 12.034f, 12.497f, 12.996f, 13.536f, 14.123f, 14.763f, 15.463f, 16.233f, 17.083f, 18.027f};
        /// <summary>
        /// Looked up by the clamped row y; divides both the depth and the size factors in
        /// GetObjectsInPics.
        /// </summary>
        private float[] Cos_Alpha = new float[]{0.707f, 0.704f, 0.702f, 0.7f, 0.698f, 0.696f, 0.694f, 0.691f, 0.689f, 0.687f, 0.685f, 0.682f,
								0.68f, 0.678f, 0.676f, 0.673f, 0.671f, 0.669f, 0.667f, 0.664f, 0.662f, 0.66f, 0.658f, 0.655f,
								0.653f, 0.651f, 0.648f, 0.646f, 0.644f, 0.641f, 0.639f, 0.637f, 0.634f, 0.632f, 0.629f, 0.627f,
								0.625f, 0.622f, 0.62f, 0.618f, 0.615f, 0.613f, 0.61f, 0.608f, 0.605f, 0.603f, 0.601f, 0.598f,
								0.596f, 0.593f, 0.591f, 0.588f, 0.586f, 0.583f, 0.581f, 0.578f, 0.576f, 0.573f, 0.571f, 0.568f,
								0.566f, 0.563f, 0.561f, 0.558f, 0.556f, 0.553f, 0.551f, 0.548f, 0.546f, 0.543f, 0.54f, 0.538f,
								0.535f, 0.533f, 0.53f, 0.528f, 0.525f, 0.522f, 0.52f, 0.517f, 0.515f, 0.512f, 0.509f, 0.507f,
								0.504f, 0.501f, 0.499f, 0.496f, 0.493f, 0.491f, 0.488f, 0.485f, 0.483f, 0.48f, 0.477f, 0.475f,
								0.472f, 0.469f, 0.467f, 0.464f, 0.461f, 0.459f, 0.456f, 0.453f, 0.45f, 0.448f, 0.445f, 0.442f,
								0.439f, 0.437f, 0.434f, 0.431f, 0.428f, 0.426f, 0.423f, 0.42f, 0.417f, 0.415f, 0.412f, 0.409f,
								0.406f, 0.403f, 0.401f, 0.398f, 0.395f, 0.392f, 0.389f, 0.387f, 0.384f, 0.381f, 0.378f, 0.375f,
								0.372f, 0.37f, 0.367f, 0.364f, 0.361f, 0.358f, 0.355f, 0.353f, 0.35f, 0.347f, 0.344f, 0.341f,
								0.338f, 0.335f, 0.332f, 0.33f, 0.327f, 0.324f, 0.321f, 0.318f, 0.315f, 0.312f, 0.309f, 0.306f,
								0.304f, 0.301f, 0.298f, 0.295f, 0.292f, 0.289f, 0.286f, 0.283f, 0.28f, 0.277f, 0.274f, 0.271f,
								0.268f, 0.265f, 0.263f, 0.26f, 0.257f, 0.254f, 0.251f, 0.248f, 0.245f, 0.242f, 0.239f, 0.236f,
								0.233f, 0.23f, 0.227f, 0.224f, 0.221f, 0.218f, 0.215f, 0.212f, 0.209f, 0.206f, 0.203f, 0.2f,
								0.197f, 0.194f, 0.191f, 0.188f, 0.185f, 0.182f, 0.179f, 0.176f, 0.173f, 0.17f, 0.167f, 0.164f,
								0.161f, 0.158f, 0.155f, 0.152f, 0.149f, 0.146f, 0.143f, 0.14f, 0.137f, 0.134f, 0.131f, 0.128f,
								0.125f, 0.122f, 0.119f, 0.116f, 0.113f, 0.11f, 0.107f, 0.104f, 0.101f, 0.098f, 0.094f, 0.091f,
								0.088f, 0.085f, 0.082f, 0.079f, 0.076f, 0.073f, 0.07f, 0.067f, 0.064f, 0.061f, 0.058f, 0.055f};
        /// <summary>
        /// Looked up by a patch's clamped column x to compute RealX.
        /// </summary>
        private float[] Tan_Beta = new float[]{-0.531f, -0.527f, -0.523f, -0.52f, -0.516f, -0.512f, -0.508f, -0.504f, -0.5f, -0.496f, -0.493f, -0.489f,
								-0.485f, -0.481f, -0.478f, -0.474f, -0.47f, -0.466f, -0.463f, -0.459f, -0.455f, -0.452f, -0.448f, -0.444f,
								-0.441f, -0.437f, -0.433f, -0.43f, -0.426f, -0.422f, -0.419f, -0.415f, -0.412f, -0.408f, -0.405f, -0.401f,
								-0.397f, -0.394f, -0.39f, -0.387f, -0.383f, -0.38f, -0.376f, -0.373f, -0.369f, -0.366f, -0.362f, -0.359f,
								-0.356f, -0.352f, -0.349f, -0.345f, -0.342f, -0.338f, -0.335f, -0.332f, -0.328f, -0.325f, -0.322f, -0.318f,
								-0.315f, -0.311f, -0.308f, -0.305f, -0.301f, -0.298f, -0.295f, -0.291f, -0.288f, -0.285f, -0.282f, -0.278f,
								-0.275f, -0.272f, -0.268f, -0.265f, -0.262f, -0.259f, -0.255f, -0.252f, -0.249f, -0.246f, -0.242f, -0.239f,
								-0.236f, -0.233f, -0.229f, -0.226f, -0.223f, -0.22f, -0.217f, -0.213f, -0.21f, -0.207f, -0.204f, -0.201f,
								-0.198f, -0.194f, -0.191f, -0.188f, -0.185f, -0.182f, -0.179f, -0.175f, -0.172f, -0.169f, -0.166f, -0.163f,
								-0.16f, -0.157f, -0.153f, -0.15f, -0.147f, -0.144f, -0.141f, -0.138f, -0.135f, -0.132f, -0.128f, -0.125f,
								-0.122f, -0.119f, -0.116f, -0.113f, -0.11f, -0.107f, -0.104f, -0.101f, -0.098f, -0.094f, -0.091f, -0.088f,
								-0.085f, -0.082f, -0.079f, -0.076f, -0.073f, -0.07f, -0.067f, -0.064f, -0.061f, -0.058f, -0.055f, -0.051f,
								-0.048f, -0.045f, -0.042f, -0.039f, -0.036f, -0.033f, -0.03f, -0.027f, -0.024f, -0.021f, -0.018f, -0.015f,
								-0.012f, -0.009f, -0.006f, -0.003f, 0f, 0.003f, 0.006f, 0.009f, 0.012f, 0.015f, 0.018f, 0.021f,
								0.024f, 0.027f, 0.03f, 0.033f, 0.036f, 0.039f, 0.042f, 0.045f, 0.048f, 0.051f, 0.055f, 0.058f,
								0.061f, 0.064f, 0.067f, 0.07f, 0.073f, 0.076f, 0.079f, 0.082f, 0.085f, 0.088f, 0.091f, 0.094f,
								0.098f, 0.101f, 0.104f, 0.107f, 0.11f, 0.113f, 0.116f, 0.119f, 0.122f, 0.125f, 0.128f, 0.132f,
								0.135f, 0.138f, 0.141f, 0.144f, 0.147f, 0.15f, 0.153f, 0.157f, 0.16f, 0.163f, 0.166f, 0.169f,
								0.172f, 0.175f, 0.179f, 0.182f, 0.185f, 0.188f, 0.191f, 0.194f, 0.198f, 0.201f, 0.204f, 0.207f,
								0.21f, 0.213f, 0.217f, 0.22f, 0.223f, 0.226f, 0.229f, 0.233f, 0.236f, 0.239f, 0.242f, 0.246f,
								0.249f, 0.252f, 0.255f, 0.259f, 0.262f, 0.265f, 0.268f, 0.272f, 0.275f, 0.278f, 0.282f, 0.285f,
								0.288f, 0.291f, 0.295f, 0.298f, 0.301f, 0.305f, 0.308f, 0.311f, 0.315f, 0.318f, 0.322f, 0.325f,
								0.328f, 0.332f, 0.335f, 0.338f, 0.342f, 0.345f, 0.349f, 0.352f, 0.356f, 0.359f, 0.362f, 0.366f,
								0.369f, 0.373f, 0.376f, 0.38f, 0.383f, 0.387f, 0.39f, 0.394f, 0.397f, 0.401f, 0.405f, 0.408f,
								0.412f, 0.415f, 0.419f, 0.422f, 0.426f, 0.43f, 0.433f, 0.437f, 0.441f, 0.444f, 0.448f, 0.452f,
								0.455f, 0.459f, 0.463f, 0.466f, 0.47f, 0.474f, 0.478f, 0.481f, 0.485f, 0.489f, 0.493f, 0.496f,
								0.5f, 0.504f, 0.508f, 0.512f, 0.516f, 0.52f, 0.523f, 0.527f};
        /// <summary>
        /// Looked up by the clamped column x; its square divides the length factor in
        /// GetObjectsInPics.
        /// </summary>
        private float[] Cos_Beta = new float[]{0.882f, 0.884f, 0.885f, 0.887f, 0.888f, 0.89f, 0.891f, 0.892f, 0.894f, 0.895f, 0.896f, 0.898f,
								0.899f, 0.9f, 0.902f, 0.903f, 0.904f, 0.906f, 0.907f, 0.908f, 0.909f, 0.911f, 0.912f, 0.913f,
								0.914f, 0.916f, 0.917f, 0.918f, 0.919f, 0.921f, 0.922f, 0.923f, 0.924f, 0.925f, 0.926f, 0.927f,
								0.929f, 0.93f, 0.931f, 0.932f, 0.933f, 0.934f, 0.935f, 0.936f, 0.937f, 0.938f, 0.939f, 0.941f,
								0.942f, 0.943f, 0.944f, 0.945f, 0.946f, 0.947f, 0.948f, 0.949f, 0.949f, 0.95f, 0.951f, 0.952f,
								0.953f, 0.954f, 0.955f, 0.956f, 0.957f, 0.958f, 0.959f, 0.959f, 0.96f, 0.961f, 0.962f, 0.963f,
								0.964f, 0.964f, 0.965f, 0.966f, 0.967f, 0.968f, 0.968f, 0.969f, 0.97f, 0.971f, 0.971f, 0.972f,
								0.973f, 0.973f, 0.974f, 0.975f, 0.975f, 0.976f, 0.977f, 0.977f, 0.978f, 0.979f, 0.979f, 0.98f,
								0.98f, 0.981f, 0.982f, 0.982f, 0.983f, 0.983f, 0.984f, 0.984f, 0.985f, 0.985f, 0.986f, 0.986f,
								0.987f, 0.987f, 0.988f, 0.988f, 0.989f, 0.989f, 0.99f, 0.99f, 0.99f, 0.991f, 0.991f, 0.992f,
								0.992f, 0.992f, 0.993f, 0.993f, 0.993f, 0.994f, 0.994f, 0.994f, 0.995f, 0.995f, 0.995f, 0.996f,
								0.996f, 0.996f, 0.996f, 0.997f, 0.997f, 0.997f, 0.997f, 0.997f, 0.998f, 0.998f, 0.998f, 0.998f,
								0.998f, 0.998f, 0.999f, 0.999f, 0.999f, 0.999f, 0.999f, 0.999f, 0.999f, 0.999f, 0.999f, 0.999f,
								0.999f, 0.999f, 0.999f, 0.999f, 1f, 0.999f, 0.999f, 0.999f, 0.999f, 0.999f, 0.999f, 0.999f,
								0.999f, 0.999f, 0.999f, 0.999f, 0.999f, 0.999f, 0.999f, 0.998f, 0.998f, 0.998f, 0.998f, 0.998f,
								0.998f, 0.997f, 0.997f, 0.997f, 0.997f, 0.997f, 0.996f, 0.996f, 0.996f, 0.996f, 0.995f, 0.995f,
								0.995f, 0.994f, 0.994f, 0.994f, 0.993f, 0.993f, 0.993f, 0.992f, 0.992f, 0.992f, 0.991f, 0.991f,
								0.99f, 0.99f, 0.99f, 0.989f, 0.989f, 0.988f, 0.988f, 0.987f, 0.987f, 0.986f, 0.986f, 0.985f,
								0.985f, 0.984f, 0.984f, 0.983f, 0.983f, 0.982f, 0.982f, 0.981f, 0.98f, 0.98f, 0.979f, 0.979f,
								0.978f, 0.977f, 0.977f, 0.976f, 0.975f, 0.975f, 0.974f, 0.973f, 0.973f, 0.972f, 0.971f, 0.971f,
								0.97f, 0.969f, 0.968f, 0.968f, 0.967f, 0.966f, 0.965f, 0.964f, 0.964f, 0.963f, 0.962f, 0.961f,
								0.96f, 0.959f, 0.959f, 0.958f, 0.957f, 0.956f, 0.955f, 0.954f, 0.953f, 0.952f, 0.951f, 0.95f,
								0.949f, 0.949f, 0.948f, 0.947f, 0.946f, 0.945f, 0.944f, 0.943f, 0.942f, 0.941f, 0.939f, 0.938f,
								0.937f, 0.936f, 0.935f, 0.934f, 0.933f, 0.932f, 0.931f, 0.93f, 0.929f, 0.927f, 0.926f, 0.925f,
								0.924f, 0.923f, 0.922f, 0.921f, 0.919f, 0.918f, 0.917f, 0.916f, 0.914f, 0.913f, 0.912f, 0.911f,
								0.909f, 0.908f, 0.907f, 0.906f, 0.904f, 0.903f, 0.902f, 0.9f, 0.899f, 0.898f, 0.896f, 0.895f,
								0.894f, 0.892f, 0.891f, 0.89f, 0.888f, 0.887f, 0.885f, 0.884f};

        /// <summary>
        /// Scale factor in the width and length estimates of GetObjectsInPics.
        /// </summary>
        float delta_redian_per_pixel = 0.0030543f;
        /// <summary>
        /// Each surviving patch of at least 8 pixels becomes a centroid: x is the mean column
        /// clamped to 0..319, and y is 239 minus the mean row, clamped to 0..239. For example, sums
        /// 4600 and 2000 over 40 pixels give x 115 and y 189. The tables then give RealX, RealY and
        /// an area of RWidth times RLength times the pixel count.
        /// </summary>
        private void GetObjectsInPics()
        {
            int d = 0, i = 0;
            int limit = 8;            //size filter
            float RWidth, RLength, RDepth;
            RWidth = RLength = RDepth = 16;
            int result;
            int x=0, y=0;
            
            for (i = 0; i < total_color_patchs; i++)
            {
                if (cp[i].color == -1) continue;
                if (cp[i].total_num < limit) continue;
                x = cp[i].CenterX / cp[i].total_num;
                x = x > 319 ? 319 : x < 0 ? 0 : x;
                y = 239 - cp[i].CenterY / cp[i].total_num;
                y = y > 239 ? 239 : y < 0 ? 0 : y;

                cpSel[d].CenterX = x;
                cpSel[d].CenterY = y;
                cpSel[d].total_num = cp[i].total_num;
                cpSel[d].RealY = (int)(RDepth * Tan_Alpha[y]);
                cpSel[d].RealX = (int)(RDepth / Cos_Alpha[y] * Tan_Beta[x]);
                RWidth = RDepth * delta_redian_per_pixel / Cos_Alpha[y] / Cos_Alpha[y];
                RLength = RDepth * delta_redian_per_pixel / Cos_Alpha[y] / Cos_Beta[x] / Cos_Beta[x];
                cpSel[d].Area = (int)(RWidth * RLength * cp[i].total_num);

                result = cpSel[d].Area;
                cpSel[d].color = cp[i].color;
                // Area windows by class: class 0 keeps 9..76, class 1 keeps 4..26, class 2 keeps
                // 6..46, and other classes are kept. A rejected patch was already written to
                // cpSel[d] and is overwritten by the next one, because d advances only on a keep.
                if (cp[i].color == 0 && (result < 9 || result > 76)) continue;
                if (cp[i].color == 1 && (result < 4 || result > 26)) continue;
                if (cp[i].color == 2 && (result < 6 || result > 46)) continue;
                d++;
            }
        }
        /// <summary>
        /// Writes the list as XML to Rescue\Colors.xml under the config folder; the lookup table is
        /// not rebuilt here, so InitLookupTable must run for the changes to affect ColorImage.
        /// </summary>
        public void SaveColorRanges()
        {
            if (colors != null)
                ObjectXMLSerializer<List<ColorRange>>.Save(colors, CSF.Get(CSFolder.Config) + "Rescue\\Colors.xml");
        }
        /// <summary>
        /// Loads the saved ranges or starts with an empty list, rebuilds the lookup table, and
        /// allocates the row buffers and patch objects that the patch scan writes into. Initialize
        /// calls it before any front camera frame is processed.
        /// </summary>
        public void LoadColorRanges()
        {
            if (File.Exists(CSF.Get(CSFolder.Config) + "Rescue\\Colors.xml"))
                colors = ObjectXMLSerializer<List<ColorRange>>.Load(CSF.Get(CSFolder.Config) + "Rescue\\Colors.xml");
            if (colors == null)
                colors = new List<ColorRange>();
            InitLookupTable();
            for (int i = 0; i < 320; i++)
            {
                curline_cs[i] = new ColorSegement();
                preline_cs[i] = new ColorSegement();
            }
            for (int i = 0; i < 1800 * 2; i++)
            {
                cp[i] = new ColorPatch();
                if (i < 1000) cpSel[i] = new ColorPatch();
            }
        }
        #endregion
        #endregion

        
    }
}
