/*
 * Wraps a physical robot that is reached over a ZigBee serial link as a simulation entity, and
 * adds a music-playing entity and static helpers that turn component parameters into physics
 * shapes. WheelBot_Real's constructor reads an RE_Interface's component list to count actuators
 * and sensors, flag which components are present, and work out which speed slot each wheel motor
 * uses. Its command methods build fixed-length character frames ('<', '!', two ID chars, a type
 * letter, a payload, '!', '>') and pass them to ZigBeeCom.Send. Incoming frames reach
 * MyParsePacket, which Connect registers as the callback; it updates mode, play state and sensor
 * values, and GetData later returns those values. ReSendCmd must be called repeatedly because it
 * resends the game state and detects a silent link. RE_MusicPlayer drives winmm's MCI string
 * commands, and every instance uses the same alias, MediaFile.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;


using Microsoft.Ccr.Core;
using Microsoft.Dss.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Dss.ServiceModel.DsspServiceBase;
using Microsoft.Dss.ServiceModel.Dssp;

using Microsoft.Robotics.Simulation;
using Microsoft.Robotics.Simulation.Engine;
using Microsoft.Robotics.Simulation.Physics;
using W3C.Soap;

using Microsoft.Xna.Framework.Graphics;

using CS.Base.ZigbeeCOM;


using System.IO;

using Microsoft.Robotics.PhysicalModel;


using System.Data;

using System.Drawing.Imaging;

using CS.Base.RobotDesign;

namespace CS.Rescue.Lib
{
    // Entity for a real robot: its serialized properties hold the connection parameters and
    // per-component tables, and its methods exchange frames with the robot over ZigBeeCom.
    [DataContract]
    [Editor(typeof(GenericObjectEditor), typeof(System.Drawing.Design.UITypeEditor))]

    #region [REAL ROBOT]
    public class WheelBot_Real : VisualEntity
    {
        /// <summary>
        /// ToString uses this name first when it is set.
        /// </summary>
        private string _nickname;
        [DataMember]
        [ReadOnly(true)]
        public string nickname
        {
            get { return _nickname; }
            set { _nickname = value; }
        }

        /// <summary>
        /// Fallback order is nickname, then entity state name, then the base type's text.
        /// </summary>
        public override string ToString()
        {
            if (_nickname != null)
                return _nickname;
            else if (this.EntityState.Name != null)
                return this.EntityState.Name;
            else
                return base.ToString();
        }

        /// <summary>
        /// SetHead copies the first two characters into every outgoing frame, so MyID must have at
        /// least two characters before any command is sent; it is also the key passed to
        /// ZigBeeCom.Open and Close.
        /// </summary>
        private string _MyID;
        [DataMember]
        [ReadOnly(true)]
        public string MyID
        {
            get { return _MyID; }
            set { _MyID = value; }
        }

        private ComPara _portPara;
        [DataMember]
        [ReadOnly(true)]
        public ComPara portPara
        {
            get { return _portPara; }
            set { _portPara = value; }
        }

        /// <summary>
        /// Added to '0' in the game-state frame, so only 0–9 produce a digit character.
        /// </summary>
        private int _GameID = 0;
        [DataMember]
        [ReadOnly(true)]
        public int GameID
        {
            get { return _GameID; }
            set { _GameID = value; }
        }

        /// <summary>
        /// Overwritten by incoming 'p' packets, but only with the values 0, 1 or 2.
        /// </summary>
        private int _AI_Mode = 1;
        [DataMember]
        [ReadOnly(true)]
        public int AI_Mode
        {
            get { return _AI_Mode; }
            set { _AI_Mode = value; }
        }

        /// <summary>
        /// The constructor sets this when any actuator's Pin1 falls in the PIN_PORT0_CH0..PIN_LZ_J4
        /// range; it switches the four-wheel SetSpeed to frame type 'W'.
        /// </summary>
        private bool _bLogoMotor = false;
        [DataMember]
        [ReadOnly(false)]
        public bool bLogoMotor
        {
            get { return _bLogoMotor; }
            set { _bLogoMotor = value; }
        }

        // robot design
        private int[] _CompMax = new int[(int)COMPONENT_ENUM.COMPONENTENUM_COUNT];
        /// <summary>
        /// This array and the three after it are indexed by COMPONENT_ENUM and filled by the
        /// constructor; entries for absent components keep their defaults (0 or null).
        /// </summary>
        [DataMember]
        [Browsable(false)]
        public int[] CompMax { get { return _CompMax; } set { _CompMax = value; } }

        private int[] _CompMin = new int[(int)COMPONENT_ENUM.COMPONENTENUM_COUNT];
        [DataMember]
        [Browsable(false)]
        public int[] CompMin { get { return _CompMin; } set { _CompMin = value; } }
        
        private string[] _CompName = new string[(int)COMPONENT_ENUM.COMPONENTENUM_COUNT];
        [DataMember]
        [Browsable(false)]
        public string[] CompName { get { return _CompName; } set { _CompName = value; } }

        private string[] _CompPicturName = new string[(int)COMPONENT_ENUM.COMPONENTENUM_COUNT];
        [DataMember]
        [Browsable(false)]
        public string[] CompPicturName { get { return _CompPicturName; } set { _CompPicturName = value; } }

        private Guid _IntefaceID;
        [DataMember]
        public Guid IntefaceID
        {
            get { return _IntefaceID; }
            set { _IntefaceID = value; }
        }

        /// <summary>
        /// Set only by the four-argument constructor and returned by Get_RE_Interface; it stays
        /// null after the parameterless constructor.
        /// </summary>
        private RE_Interface _re_interface = null;
        public RE_Interface Get_RE_Interface()
        {
            return _re_interface;
        }

        /// <summary>
        /// Presence flags per COMPONENT_ENUM value; their order decides how GetData and the 's'
        /// parser map values to components.
        /// </summary>
        private bool[] _bComponent = new bool[(int)COMPONENT_ENUM.COMPONENTENUM_COUNT];
        [DataMember]
        [Browsable(false)]
        public bool[] bComponent { get { return _bComponent; } set { _bComponent = value; } }
        
        /// <summary>
        /// Number of listed components at or above COM_US0; it sizes GetData's output and sets the
        /// length that 's' packets must have.
        /// </summary>
        private int _SensorPara_Num = 0;
        [DataMember]
        [Browsable(false)]
        public int SensorPara_Num { get { return _SensorPara_Num; } set { _SensorPara_Num = value; } }
        
        private int _ActuatorPara_Num = 0;
        [DataMember]
        [Browsable(false)]
        public int ActuatorPara_Num { get { return _ActuatorPara_Num; } set { _ActuatorPara_Num = value; } }

        /// <summary>
        /// Slot (0–3) of this wheel among the four speed characters cmd[5]..cmd[8]; the default 0
        /// means the first slot.
        /// </summary>
        private int _WheelID_1 = 0;
        [DataMember]
        [Browsable(false)]
        public int WheelID_1 { get { return _WheelID_1; } set { _WheelID_1 = value; } }

        private int _WheelID_2 = 0;
        [DataMember]
        [Browsable(false)]
        public int WheelID_2 { get { return _WheelID_2; } set { _WheelID_2 = value; } }

        private int _WheelID_3 = 0;
        [DataMember]
        [Browsable(false)]
        public int WheelID_3 { get { return _WheelID_3; } set { _WheelID_3 = value; } }

        private int _WheelID_4 = 0;
        [DataMember]
        [Browsable(false)]
        public int WheelID_4 { get { return _WheelID_4; } set { _WheelID_4 = value; } }

        
        /// <summary>
        /// Walks the components from COM_US0 in enum order and copies each present one's value into
        /// the next free slot. For example, if only US0 and US2 are present, data is [value of US0,
        /// value of US2]. It returns false as soon as more present components are found than
        /// SensorPara_Num allows; the slots filled before that keep their values.
        /// </summary>
        public bool GetData(out int[] data)
        {
            int i = -1;
            data = new int[_SensorPara_Num];
            for (int index = (int)COMPONENT_ENUM.COM_US0; index < (int)COMPONENT_ENUM.COMPONENTENUM_COUNT; ++index)
            {
                if (_bComponent[index] == false)
                    continue;
                i++;
                if (i >= _SensorPara_Num)
                    return false;
                data[i] = _SensorValues[index];
            }

            return true;
        }
        
        /// <summary>
        /// Leaves every table at its defaults and _re_interface null.
        /// </summary>
        public WheelBot_Real()
        {
        }

        /// <summary>
        /// recv_pk_id holds the last packet-id char accepted from a 'p' packet. send_px_id is the
        /// sequence char placed in outgoing 'P' frames. Both start at 48 ('0').
        /// </summary>
        public byte recv_pk_id = 48;
        public byte send_px_id = 48;
        /// <summary>
        /// Latest value per COMPONENT_ENUM index, written by 's' packets and, for COM_BOT_TIME, by
        /// 'p' packets.
        /// </summary>
        private int[] _SensorValues = new int[(int)COMPONENT_ENUM.COMPONENTENUM_COUNT];

        /// <summary>
        /// re_interface must not be null, because its Components list is enumerated immediately.
        /// </summary>
        public WheelBot_Real(string NickName, ComPara PortPara, string ID, RE_Interface re_interface)
            : this()
        {
            _re_interface = re_interface;

            for (int i = 0; i < (int)COMPONENT_ENUM.COMPONENTENUM_COUNT; ++i)
                _bComponent[i] = false;

            _SensorPara_Num = 0;
            _ActuatorPara_Num = 0;
            foreach (RE_Component comp in re_interface.Components)
            {
                // Actuators are components strictly between COM_LED0 and COM_US0 - 1; both bounds
                // are excluded.
                if (comp.Component > COMPONENT_ENUM.COM_LED0
                    && comp.Component < COMPONENT_ENUM.COM_US0 - 1)
                {
                    _ActuatorPara_Num++;

                    // wheel     
                    if ((int)comp.Pin1 >= (int)PIN_ENUM.PIN_PORT0_CH0 && (int)comp.Pin1 <= (int)PIN_ENUM.PIN_LZ_J4)
                        bLogoMotor = true;

                    // The wheel slot comes from Pin1. For a port pin it is the offset from
                    // PIN_PORT0_CH0. For a J pin it is the offset from PIN_J1P1, halved by integer
                    // division when Pin2 is also a J pin after PIN_J1P1. For example, Pin1 =
                    // J1P1+4 and Pin2 = J1P1+5 give 4 / 2 = 2, which is slot cmd[7]. If Pin1 is in
                    // neither range, the slot stays 0.
                    if (comp.Component == COMPONENT_ENUM.COM_WHEEL0)
                    {
                        if ((int)comp.Pin1 >= (int)PIN_ENUM.PIN_PORT0_CH0 && (int)comp.Pin1 <= (int)PIN_ENUM.PIN_LZ_J4)
                            _WheelID_1 = (int)comp.Pin1 - (int)PIN_ENUM.PIN_PORT0_CH0;
                        if ((int)comp.Pin1 >= (int)PIN_ENUM.PIN_J1P1 && (int)comp.Pin1 < (int)PIN_ENUM.PIN_J4P2)
                        {
                            _WheelID_1 = (int)comp.Pin1 - (int)PIN_ENUM.PIN_J1P1;
                            if ((int)comp.Pin2 > (int)PIN_ENUM.PIN_J1P1 && (int)comp.Pin2 <= (int)PIN_ENUM.PIN_J4P2)
                                _WheelID_1 /= 2;
                        }
                    }
                    if (comp.Component == COMPONENT_ENUM.COM_WHEEL1)
                    {
                        if ((int)comp.Pin1 >= (int)PIN_ENUM.PIN_PORT0_CH0 && (int)comp.Pin1 <= (int)PIN_ENUM.PIN_LZ_J4)
                            _WheelID_2 = (int)comp.Pin1 - (int)PIN_ENUM.PIN_PORT0_CH0;
                        if ((int)comp.Pin1 >= (int)PIN_ENUM.PIN_J1P1 && (int)comp.Pin1 < (int)PIN_ENUM.PIN_J4P2)
                        {
                            _WheelID_2 = (int)comp.Pin1 - (int)PIN_ENUM.PIN_J1P1;
                            if ((int)comp.Pin2 > (int)PIN_ENUM.PIN_J1P1 && (int)comp.Pin2 <= (int)PIN_ENUM.PIN_J4P2)
                                _WheelID_2 /= 2;
                        }
                    }

                    if (comp.Component == COMPONENT_ENUM.COM_WHEEL2)
                    {
                        if ((int)comp.Pin1 >= (int)PIN_ENUM.PIN_PORT0_CH0 && (int)comp.Pin1 <= (int)PIN_ENUM.PIN_LZ_J4)
                            _WheelID_3 = (int)comp.Pin1 - (int)PIN_ENUM.PIN_PORT0_CH0;
                        if ((int)comp.Pin1 >= (int)PIN_ENUM.PIN_J1P1 && (int)comp.Pin1 < (int)PIN_ENUM.PIN_J4P2)
                        {
                            _WheelID_3 = (int)comp.Pin1 - (int)PIN_ENUM.PIN_J1P1;
                            if ((int)comp.Pin2 > (int)PIN_ENUM.PIN_J1P1 && (int)comp.Pin2 <= (int)PIN_ENUM.PIN_J4P2)
                                _WheelID_3 /= 2;
                        }
                    }
                    if (comp.Component == COMPONENT_ENUM.COM_WHEEL3)
                    {
                        if ((int)comp.Pin1 >= (int)PIN_ENUM.PIN_PORT0_CH0 && (int)comp.Pin1 <= (int)PIN_ENUM.PIN_LZ_J4)
                            _WheelID_4 = (int)comp.Pin1 - (int)PIN_ENUM.PIN_PORT0_CH0;
                        if ((int)comp.Pin1 >= (int)PIN_ENUM.PIN_J1P1 && (int)comp.Pin1 < (int)PIN_ENUM.PIN_J4P2)
                        {
                            _WheelID_4 = (int)comp.Pin1 - (int)PIN_ENUM.PIN_J1P1;
                            if ((int)comp.Pin2 > (int)PIN_ENUM.PIN_J1P1 && (int)comp.Pin2 <= (int)PIN_ENUM.PIN_J4P2)
                                _WheelID_4 /= 2;
                        }
                    }
                }
                // Sensors are counted from COM_US0 up to, but not including, COMPONENTENUM_COUNT.
                if (comp.Component >= COMPONENT_ENUM.COM_US0 &&
                    comp.Component < COMPONENT_ENUM.COMPONENTENUM_COUNT)
                {
                    _SensorPara_Num++;
                }

                // Every listed component is flagged and its limits, name and picture are stored.
                // If two entries share an enum value, the later one overwrites the stored data,
                // but the counters above still count both.
                _bComponent[(int)comp.Component] = true;
                _CompMax[(int)comp.Component] = comp.Max;
                _CompMin[(int)comp.Component] = comp.Min;
                _CompName[(int)comp.Component] = comp.Name1;
                _CompPicturName[(int)comp.Component] = comp.PictureFile;
            }
            _nickname = NickName;
            _portPara = PortPara;
            // Goes through the property setter, which only stores the value.
            MyID = ID;
        }

        # region [robot control]

        /// <summary>
        /// Stays -1 until NewAction is called.
        /// </summary>
        private int _MyActionID = -1;

        /// <summary>
        /// Changed by Stop, Pause, Start and Play and by incoming 'p' packets; every 'P' frame
        /// carries its numeric value.
        /// </summary>
        private PlayState play_state = PlayState.Stop;
        private void SendCommand(char[] cmd)
        {
            ZigBeeCom.Send(_portPara, cmd);
        }

        #region ####command####

        /// <summary>
        /// Writes the four header characters. The array needs at least four elements and MyID at
        /// least two characters, otherwise an IndexOutOfRangeException is thrown.
        /// </summary>
        private void SetHead(ref char[] ch)
        {
            ch[0] = '<';
            ch[1] = '!';
            ch[2] = MyID[0];
            ch[3] = MyID[1];
        }

        /// <summary>
        /// Builds an 11-char 'V' frame with all four speed slots preset to '5'. Each speed is sent
        /// as an offset from '5': 0 gives '5', -5 gives '0' and 4 gives '9'. With WheelID_1 = 0,
        /// WheelID_2 = 1, left = 2 and right = -3, the payload is "7255". Only two slots are
        /// changed; if both IDs are equal, the right speed overwrites the left.
        /// </summary>
        public void SetSpeed(int left_speed, int right_speed)
        {
            char type = 'V';

            char[] cmd = new char[11];
            SetHead(ref cmd);
            cmd[4] = type;
            cmd[5] = '5';
            cmd[6] = '5';
            cmd[7] = '5';
            cmd[8] = '5';
            cmd[9] = '!';
            cmd[10] = '>';

            // 5 + WheelID must land in 5..8 to stay inside the payload, so wheel IDs must be 0–3.
            cmd[5 + _WheelID_1] = (char)('5' + left_speed);
            cmd[5 + _WheelID_2] = (char)('5' + right_speed);

            ZigBeeCom.Send(_portPara, cmd);
        }

        /// <summary>
        /// Same layout as the two-wheel form, with all four slots set and type 'W' when bLogoMotor
        /// is true; a later wheel overwrites an earlier one that shares its slot.
        /// </summary>
        public void SetSpeed(int wheel1, int wheel2, int wheel3, int wheel4)
        {
            char type = 'V';
            if (this._bLogoMotor)
                type = 'W';

            char[] cmd = new char[11];
            SetHead(ref cmd);
            cmd[4] = type;
            cmd[5] = '5';
            cmd[6] = '5';
            cmd[7] = '5';
            cmd[8] = '5';
            cmd[9] = '!';
            cmd[10] = '>';


            cmd[5 + _WheelID_1] = (char)('5' + wheel1);
            cmd[5 + _WheelID_2] = (char)('5' + wheel2);

            cmd[5 + _WheelID_3] = (char)('5' + wheel3);
            cmd[5 + _WheelID_4] = (char)('5' + wheel4);

            ZigBeeCom.Send(_portPara, cmd);
        }

        /// <summary>
        /// A 9-char 'L' frame; LED and state are each added to 48 ('0'), so 0–9 become digit
        /// characters.
        /// </summary>
        public void SetLED(int LED, int state)
        {
            char[] cmd = new char[9];
            SetHead(ref cmd);
            cmd[4] = 'L';
            cmd[5] = (char)(48 + LED);
            cmd[6] = (char)(48 + state);
            cmd[7] = '!';
            cmd[8] = '>';
            ZigBeeCom.Send(_portPara, cmd);
        }

        /// <summary>
        /// A 13-char 'P' frame. When bNew is true, the sequence char advances and wraps from 122
        /// back to 48, which gives 75 distinct values. ReSendCmd passes false so that the same
        /// sequence char is repeated.
        /// </summary>
        public void SetAIGameState(bool bNew)
        {
            char[] cmd = new char[13];
            SetHead(ref cmd);
            if (bNew)
            {
                send_px_id++;
                if (send_px_id > 122) // z is last
                    send_px_id = 48; // 0 is first
            }
            cmd[4] = 'P';
            cmd[5] = (char)(send_px_id);
            // cmd[6] carries GameID plus the play_state value as one digit, and cmd[7] and cmd[8]
            // carry them separately. For example, GameID 2 and a state value of 1 give '3', '2',
            // '1'.
            cmd[6] = (char)('0' + GameID + (int)play_state);
            cmd[7] = (char)(GameID + '0');
            cmd[8] = (char)((int)play_state + '0');
            // Teammate info goes out as two base-64 characters; see SetNumber.
            SetNumber(this.AI_TeammateInfo, ref cmd[9], ref cmd[10]);
            cmd[11] = '!';
            cmd[12] = '>';
            ZigBeeCom.Send(_portPara, cmd);
        }

        /// <summary>
        /// A 27-char 'Q' frame (5 header chars + 10 values × 2 + 2 trailer chars). Each value is
        /// split by SetNumber's rule: 200 gives 200/64 = 3 and 200%64 = 8, which become '3' and
        /// '8'. US needs at least 4 entries and CS at least 2. Values 0–4095 fit into two
        /// characters.
        /// </summary>
        public void SendSensorsValueToReal(int[] US, int[] CS, int TeamateState, int PosX, int PosY, int PosA)
        {
            char[] cmd = new char[5+(2*10)+1+1];
            SetHead(ref cmd);
            cmd[4] = 'Q';
            cmd[5] = (char)(US[0] / 64 + 48);
            cmd[6] = (char)(US[0] % 64 + 48);
            cmd[7] = (char)(US[1] / 64 + 48);
            cmd[8] = (char)(US[1] % 64 + 48);
            cmd[9] = (char)(US[2] / 64 + 48);
            cmd[10] = (char)(US[2] % 64 + 48);
            cmd[11] = (char)(US[3] / 64 + 48);
            cmd[12] = (char)(US[3] % 64 + 48);
            cmd[13] = (char)(CS[0] / 64 + 48);
            cmd[14] = (char)(CS[0] % 64 + 48);
            cmd[15] = (char)(CS[1] / 64 + 48);
            cmd[16] = (char)(CS[1] % 64 + 48);
            cmd[17] = (char)(TeamateState / 64 + 48);
            cmd[18] = (char)(TeamateState % 64 + 48);
            cmd[19] = (char)(PosX / 64 + 48);
            cmd[20] = (char)(PosX % 64 + 48);
            cmd[21] = (char)(PosY / 64 + 48);
            cmd[22] = (char)(PosY % 64 + 48);
            cmd[23] = (char)(PosA / 64 + 48);
            cmd[24] = (char)(PosA % 64 + 48);
            cmd[25] = '!';
            cmd[26] = '>';
            ZigBeeCom.Send(_portPara, cmd);
        }

        /// <summary>
        /// A 7-char 'S' frame with no payload.
        /// </summary>
        public void UpdateSensors()
        {
            char[] cmd = new char[7];
            SetHead(ref cmd);
            cmd[4] = 'S';
            cmd[5] = '!';
            cmd[6] = '>';
            ZigBeeCom.Send(_portPara, cmd);
        }
        #endregion

        /// <summary>
        /// Set from ZigBeeCom.Open's result and cleared by Close; ReSendCmd does nothing while it
        /// is false.
        /// </summary>
        private bool _bConnected = false;
        public bool bConnected
        {
            get { return _bConnected; }
        }

        /// <summary>
        /// Becomes true whenever any packet is parsed. It becomes false on Close, or once ReSendCmd
        /// has counted more than six resends with no packet in between.
        /// </summary>
        private bool _bCommunicating = false;
        public bool bCommunicating
        {
            get { return _bCommunicating; }
        }

        /// <summary>
        /// Opens the stored port for MyID and registers MyParsePacket as the handler for incoming
        /// packets.
        /// </summary>
        public bool Connect()
        {
            bool rs = ZigBeeCom.Open(_portPara, MyID,
                    new ZigBeeCom.ParsePacket(this.MyParsePacket),
                    null, 0);
            if (rs == true)
                _bConnected = true;
            else
                _bConnected = false;
            return rs;
        }

        /// <summary>
        /// Replaces the stored port and ID before opening, so the new values remain even if the
        /// open fails.
        /// </summary>
        public bool Connect(ComPara port, String ID)
        {
            _portPara = port;
            MyID = ID;

            bool rs = ZigBeeCom.Open(_portPara, MyID,
                    new ZigBeeCom.ParsePacket(this.MyParsePacket),
                    null, 0);
            if (rs == true)
                _bConnected = true;
            else
                _bConnected = false;
            return rs;
        }

        /// <summary>
        /// Clears both status flags first, then returns whatever ZigBeeCom.Close returns.
        /// </summary>
        public int Close()
        {
            _bConnected = false;
            _bCommunicating = false;
            return ZigBeeCom.Close(_portPara, MyID);
        }
        public void GetPortInfo(out string ID, out ComPara Port)
        {
            ID = this.MyID;
            Port = this.portPara;
        }
        public string GetID()
        {
            return this.MyID;
        }
        /// <summary>
        /// WaitCount counts consecutive calls made while the state is Wating and is reset to 0 by
        /// any other state. Three calls in a row during Wating report 1, 2 and then 3.
        /// </summary>
        public PlayState GetPlayState(ref int wait_count)
        {
            if (play_state == PlayState.Wating)
            {
                WaitCount++;
            }
            else
                WaitCount = 0;

            wait_count = WaitCount;

            return play_state;
        }


        public int GetTeleport()
        {
            return this.AI_Teleport;
        }

        #region [COMMUNICATION FUNCTION]

        /// <summary>
        /// Reverses SetNumber: ('3', '8') gives (51-48)*64 + (56-48) = 200.
        /// </summary>
        private int GenNumber(char high, char low)
        {
            return (((int)high - 48) * 64 + ((int)low - 48));
        }

        /// <summary>
        /// Base-64 split offset by 48. It round-trips through GenNumber for 0–4095; negative values
        /// produce characters below '0'.
        /// </summary>
        private void SetNumber(int val, ref char high, ref char low)
        {
            high = (char)(val / 64 + 48);
            low = (char)(val % 64 + 48);
        }

        /// <summary>
        /// Read from characters 9–10 of 'p' packets that are at least 11 characters long.
        /// </summary>
        private int BotTime;
        public int WaitCount = 0;
        public int AI_Teleport = 0;
        public int AI_LED = 0;
        public int AI_LSpeed = 0;
        public int AI_RSpeed = 0;
        public int AI_MyState = 0;
        public int AI_TeammateInfo = 0;
        /// <summary>
        /// AI_SendPactet_Num goes up when the feedback id in a 'p' packet changes.
        /// AI_RecvPactet_Num goes up when a new packet id arrives and again when AI_MyState
        /// changes.
        /// </summary>
        public int AI_SendPactet_Num = 0;
        public int AI_RecvPactet_Num = 0;

        /// <summary>
        /// Only set to true in this class, when a 'p' packet carries a different AI_MyState.
        /// </summary>
        public bool bIsInfoChanged = false;
        public byte Feedback_RecvPacketID = 0;
        /// <summary>
        /// p ai GameState,gameInfo
        /// </summary>
        public void MyParsePacket(char[] packet)
        {
            // Every packet, even a short or unknown one, marks the link as communicating and
            // resets the silence counter before dispatching on the first character.
            _bCommunicating = true;
            NoPacketCount = 0;
            switch (packet[0])
            {
                // 'p' layout: [1] packet id, [2] mode digit, [4] state digit, [5–6] AI_MyState in
                // base 64, [7] teleport digit, [8] feedback id, and optionally [9–10] bot time.
                // Character [3] is not read.
                case 'p':
                    try
                    {
                        if (packet.Length < 9)
                        {
                            return;
                        }
                        // Mode and state are applied only when the packet id differs from the last
                        // accepted one. Digits out of range leave the previous value in place.
                        if (this.recv_pk_id != (byte)packet[1])
                        {
                            int val = (int)packet[2] - '0';
                            if (val >= 0 && val <= 2)
                                _AI_Mode = val;

                            val = (int)packet[4] - '0';
                            if (val >= 0 && val <= 3)
                                play_state = ((PlayState)val);

                            this.recv_pk_id = (byte)packet[1];
                            this.AI_RecvPactet_Num++;
                        }
                        if (this.AI_MyState != GenNumber(packet[5], packet[6]))
                        {
                            this.AI_RecvPactet_Num++;
                            bIsInfoChanged = true;
                        }
                        this.AI_MyState = GenNumber(packet[5], packet[6]);
                        this.AI_Teleport = (int)packet[7] - '0';

                        if (this.AI_Teleport > 0)
                        {
                            this.AI_Teleport = this.AI_Teleport + 1 - 1;
                        }

                        // Compared before Feedback_RecvPacketID is overwritten below, so each
                        // change is counted once.
                        if (this.Feedback_RecvPacketID != (byte)packet[8])
                            this.AI_SendPactet_Num++;

                        // Bot time is stored both in BotTime and in the COM_BOT_TIME sensor slot.
                        if (packet.Length >= 9 + 2)
                        {
                            BotTime = GenNumber(packet[9], packet[10]);
                            this._SensorValues[(int)COMPONENT_ENUM.COM_BOT_TIME] = BotTime;
                        }

                        this.Feedback_RecvPacketID = (byte)packet[8];
                        // since version 1.03, we adding ponder time to the pactek, so that length >= 9+2
                    }
                    catch
                    {
                        // Any exception while decoding a 'p' packet is shown in a message box
                        // instead of being propagated.
                        MessageBox.Show("Command P");
                    }
                    break;
                // 's' layout: [1] must be the digit for SensorPara_Num - 1, and the whole packet
                // must be exactly 2 × SensorPara_Num characters. With 3 sensors, that is 's', '2'
                // followed by four characters that decode into two values. Entries of data that
                // are not decoded stay 0.
                case 's':
                    try
                    {
                        int index = (int)packet[1] - 48;
                        if (index != _SensorPara_Num - 1)
                            break;
                        if (packet.Length != 2 * _SensorPara_Num)
                            break;

                        int[] data = new int[_SensorPara_Num];
                        int sum = 0;
                        for (int i = 0; i < index; i++)
                        {
                            data[i] = GenNumber(packet[2 * i + 2], packet[2 * i + 3]);
                            sum += data[i];
                        }

                        // Decoded values go to the present components in enum order from COM_US0,
                        // skipping COM_BOT_TIME. An index error is swallowed by the empty catch,
                        // and any values already written are kept.
                        int n = -1;
                        for (int i = (int)COMPONENT_ENUM.COM_US0; i < (int)COMPONENT_ENUM.COMPONENTENUM_COUNT; i++)
                        {
                            if (i == (int)COMPONENT_ENUM.COM_BOT_TIME)
                                continue;

                            if (_bComponent[i] == false)
                                continue;
                            n++;
                            _SensorValues[i] = data[n];
                        }
                    }
                    catch
                    {

                    }
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Stop, Pause, Start and Play each set play_state and immediately send a game-state frame
        /// with a new sequence char, rather than waiting for ReSendCmd.
        /// </summary>
        public void Stop()
        {
            play_state = PlayState.Stop;
            SetAIGameState(true);
        }

        public void Pause()
        {
            play_state = PlayState.Pause;
            SetAIGameState(true);
        }

        /// <summary>
        /// Sends the Pause state, just as Pause does.
        /// </summary>
        public void Start()
        {
            play_state = PlayState.Pause;
            SetAIGameState(true);
        }

        public void Play()
        {
            play_state = PlayState.Playing;
            SetAIGameState(true);
        }
        public int MyActionID { get { return _MyActionID; } }
        /// <summary>
        /// Only records the ID; no frame is sent.
        /// </summary>
        public void NewAction( int ActionID)
        {
            _MyActionID = ActionID;
        }
        # endregion

        # region [time synchronization]
        /// <summary>
        /// Time of the last game-state resend; ReSendCmd compares the current time against it.
        /// </summary>
        private DateTime preTime = DateTime.Now;
        /// <summary>
        /// Counts resends since the last parsed packet.
        /// </summary>
        private int NoPacketCount = 0;

        /// <summary>
        /// Meant to be called often. Each call made more than 120 ms after the previous resend
        /// repeats the game-state frame with the same sequence char and increments NoPacketCount.
        /// The seventh resend with no reply clears _bCommunicating, which means at least about 840
        /// ms of silence.
        /// </summary>
        public void ReSendCmd()
        {
            if (this.bConnected == false)
                return;

            if( ( DateTime.Now - preTime ).TotalMilliseconds > 120)
            {
                NoPacketCount++;
                SetAIGameState(false);
                preTime = DateTime.Now;
            }

            if (NoPacketCount > 6)
                _bCommunicating = false;
        }
        #endregion

        # region [override funuction]
        public override void Update(FrameUpdate update)
        {
            base.Update(update);
        }

        /// <summary>
        /// Closes the ZigBee link for this port and ID before the base entity is disposed.
        /// </summary>
        public override void Dispose()
        {
            ZigBeeCom.Close(_portPara, MyID);
            base.Dispose();
        }

        /// <summary>
        /// If the robot is not already connected, it tries the stored port first. If that fails, it
        /// asks the user for a port and ID once. If that also fails, it records InitError and skips
        /// base initialization, because the thrown exception is caught right here. A robot that is
        /// already connected is initialized at once; a failing base initialization sets InitError.
        /// </summary>
        public override void Initialize(GraphicsDevice device, PhysicsEngine physicsEngine)
        {
            try
            {
                if (this.bConnected == false)
                {
                    if (Connect() == true)
                    {
                        base.Initialize(device, physicsEngine);
                        return;
                    }
                    else
                    {
                        // The dialog is prefilled with the current nickname and ID. Its port and
                        // ID replace the stored ones before the second attempt.
                        AddRealRobotForm addForm = new AddRealRobotForm(nickname, MyID);
                        addForm.TopMost = true;
                        if (addForm.ShowDialog() == DialogResult.OK)
                        {
                            _portPara = addForm.PortPara;
                            MyID = addForm.RobotID;
                            if (Connect() == true)
                            {
                                base.Initialize(device, physicsEngine);
                                return;
                            }
                        }
                        // InitError is set before the throw, so the catch below keeps this message
                        // instead of replacing it with the exception text.
                        base.InitError = "Failed to connect " + _portPara.PortName + " with ID" + MyID + ".";
                        MessageBox.Show("Failed to connect " + _portPara.PortName + " with ID" + MyID + "!");
                        throw new Exception();
                    }
                }
                else base.Initialize(device, physicsEngine);
            }
            catch (Exception Ex)
            {
                // Exception text is recorded only when no error message has been set yet.
                if (string.IsNullOrEmpty(base.InitError)) base.InitError = Ex.ToString();
            }
        }
        #endregion
    }
    #endregion

    #region [music entity]
    /// <summary>
    /// Entity that plays one audio file through MCI. Its play_state is tracked locally and is never
    /// read back from MCI.
    /// </summary>
    [DataContract]
    [Editor(typeof(GenericObjectEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public class RE_MusicPlayer : VisualEntity
    {

        # region [music play]
        // Reference to API class
        [DllImport("winmm.dll", EntryPoint = "mciSendString")]
        private static extern long mciSendString(
           string strCommand,
           StringBuilder strReturn,
           int iReturnLength,
           IntPtr hwndCallback);

        /// <summary>
        /// ToString uses this name first when it is set.
        /// </summary>
        private string _nickname;

        /// <summary>
        /// Entity Name
        /// </summary>
        [DataMember]
        public string nickname
        {
            get { return _nickname; }
            set { _nickname = value; }
        }

        public override string ToString()
        {
            if (_nickname != null)
                return _nickname;
            else if (this.EntityState.Name != null)
                return this.EntityState.Name;
            else
                return base.ToString();
        }

        /// <summary>
        /// Start checks this path for null and for existence before opening it.
        /// </summary>
        private string _MusicFileName;

        [DataMember]
        [Category("MusicPlayer")]
        [Description("The music File.")]
        public string MusicFileName
        {
            get { return _MusicFileName; }
            set { _MusicFileName = value; }
        }
        /// <summary>
        /// Holds the last MCI command string that was built.
        /// </summary>
        private string _command;
        /// <summary>
        /// When true, Play adds REPEAT to the play command.
        /// </summary>
        private bool _bLoop = false;
        public bool bLoop
        {
            get { return _bLoop; }
            set { _bLoop = value; }
        }
        /// <summary>
        /// The MCI return value is discarded here and in the other wrappers, so a failed command is
        /// not reported.
        /// </summary>
        private void MClose()
        {
            // Close currently playing source
            _command = "close MediaFile";
            mciSendString(_command, null, 0, IntPtr.Zero);
        }

        /// <summary>
        /// The path is wrapped in quotes so that paths containing spaces still parse; the file is
        /// opened as mpegvideo under the shared alias.
        /// </summary>
        private void MOpen(string sFileName)
        {
            // Open the given file
            _command = "open \"" + sFileName + "\" type mpegvideo alias MediaFile";
            mciSendString(_command, null, 0, IntPtr.Zero);
        }

        private void MPause()
        {
            // Pause the media file
            _command = "pause MediaFile";
            mciSendString(_command, null, 0, IntPtr.Zero);
        }

        private void MResume()
        {
            // Resume from pause
            _command = "resume MediaFile";
            mciSendString(_command, null, 0, IntPtr.Zero);
        }

        /// <summary>
        /// Whether REPEAT is added depends on the _bLoop field.
        /// </summary>
        private void Play(bool loop)
        {
            // Play the media file
            _command = "play MediaFile";
            if (_bLoop)
                _command += " REPEAT";
            mciSendString(_command, null, 0, IntPtr.Zero);
        }
        #endregion

        private int _MyActionID = -1;
        private PlayState play_state = PlayState.Stop;
        public int MyActionID { get { return _MyActionID; } }

        public PlayState GetPlayState()
        {
            return play_state;
        }
        /// <summary>
        /// Marks the player as Playing and stores the ID without sending any MCI command.
        /// </summary>
        public void NewAction(int ActionID)
        {
            play_state = PlayState.Playing;
            _MyActionID = ActionID;
        }


        /// <summary>
        /// Returns false without touching MCI if the file name is null or the file does not exist.
        /// Otherwise it closes any open alias, opens the file and leaves the state at Stop; Play
        /// must be called to hear anything.
        /// </summary>
        public bool Start()
        {
            if (_MusicFileName == null)
                return false;
            if (System.IO.File.Exists(_MusicFileName) == false)
                return false;

            MClose();
            MOpen(_MusicFileName);
            play_state = PlayState.Stop;
            return true;
        }
        /// <summary>
        /// Closes the alias, so Start must reopen the file before Play can work again.
        /// </summary>
        public void Stop()
        {
            play_state = PlayState.Stop;
            MClose();
        }

        public void Pause()
        {
            MPause();
            play_state = PlayState.Pause;
        }
        public void Resume()
        {
            MResume();
            play_state = PlayState.Playing;
        }

        /// <summary>
        /// When paused it resumes from the paused position; otherwise it issues a play command.
        /// Either way the state becomes Playing.
        /// </summary>
        public void Play()
        {
            if (play_state == PlayState.Pause)
                MResume();
            else
                Play(_bLoop);
            play_state = PlayState.Playing;
        }



        public RE_MusicPlayer()
        {
            Flags = VisualEntityProperties.DisableBackfaceCulling;
        }
        /// <summary>
        /// Does not chain to the parameterless constructor, so Flags keeps its default here.
        /// </summary>
        public RE_MusicPlayer(string music_filename)
        {
            _MusicFileName = music_filename;
        }
        # region [initialization]
        //	Is initialized are needed.
        public override void Initialize(GraphicsDevice device, PhysicsEngine physicsEngine)
        {
            // On failure the entity is marked as not initialized and the exception text is stored
            // in InitError.
            try
            {
                base.Initialize(device, physicsEngine);
            }
            catch (Exception Ex)
            {
                base.HasBeenInitialized = false;
                base.InitError = Ex.ToString();
            }
        }
        #endregion

        //	Update, as defined in the base class, must also be overridden
        public override void Update(FrameUpdate update)
        {
            base.Update(update);
        }
    }
    #endregion

    #region [DIY_Helper]
    /// <summary>
    /// Static helpers that build physics shapes and poses from component parameters given in
    /// degrees.
    /// </summary>
    public static class DIY_Helper
    {
        /// <summary>
        /// One BoxShape per BoxParameter. Each rotation angle is converted from degrees with
        /// 3.14159/180 (90° ≈ 1.5708 rad), and the X, Y and Z axis rotations are multiplied in that
        /// order. comp.Linker must not be null.
        /// </summary>
        public static List<BoxShape> GetBoxShapes( RE_Component comp )
        {
            List<BoxShape> boxes = new List<BoxShape>();
            foreach (BoxParameter bp in comp.Linker.BoxShapes)
            {
                Quaternion q1 = Quaternion.FromAxisAngle(1, 0, 0, bp.rotation.X * 3.14159f / 180f);
                Quaternion q2 = Quaternion.FromAxisAngle(0, 1, 0, bp.rotation.Y * 3.14159f / 180f);
                Quaternion q3 = Quaternion.FromAxisAngle(0, 0, 1, bp.rotation.Z * 3.14159f / 180f);
                BoxShapeProperties bodyProperties = new BoxShapeProperties(bp.mass, new Pose(bp.position, q1 * q2 * q3), bp.dimemsion);
                bodyProperties.DiffuseColor = bp.diffusecolor;
                boxes.Add(new BoxShape(bodyProperties));
            }
            return boxes;
        }

        /// <summary>
        /// Same conversion as GetBoxShapes, producing spheres from each parameter's radius.
        /// </summary>
        public static List<SphereShape> GetSphereShapes(RE_Component comp)
        {
            List<SphereShape> spheres = new List<SphereShape>();
            foreach( SphereParameter bp in comp.Linker.SphereShapes )
            {
                Quaternion q1 = Quaternion.FromAxisAngle(1, 0, 0, bp.rotation.X * 3.14159f / 180f);
                Quaternion q2 = Quaternion.FromAxisAngle(0, 1, 0, bp.rotation.Y * 3.14159f / 180f);
                Quaternion q3 = Quaternion.FromAxisAngle(0, 0, 1, bp.rotation.Z * 3.14159f / 180f);
                SphereShapeProperties sphereProperties = new SphereShapeProperties(bp.mass, new Pose(bp.position, q1 * q2 * q3), bp.radius);
                sphereProperties.DiffuseColor = bp.diffusecolor;
                spheres.Add(new SphereShape(sphereProperties));
            }
            return spheres;
        }

        public static int id = 0;

        /// <summary>
        /// Converts degree angles to a pose with the same X·Y·Z quaternion product as the shape
        /// helpers.
        /// </summary>
        public static Pose GetPose(Vector3 position, Vector3 rotation)
        {
            Quaternion q1 = Quaternion.FromAxisAngle(1, 0, 0, rotation.X * 3.14159f / 180f);
            Quaternion q2 = Quaternion.FromAxisAngle(0, 1, 0, rotation.Y * 3.14159f / 180f);
            Quaternion q3 = Quaternion.FromAxisAngle(0, 0, 1, rotation.Z * 3.14159f / 180f);
            return new Pose(position, q1 * q2 * q3);
        }

        /// <summary>
        /// Returns the first component in list order with the given enum value, or null if there is
        /// none.
        /// </summary>
        public static RE_Component FindComponent(RE_Interface re_i, COMPONENT_ENUM com)
        {
            foreach (RE_Component part in re_i.Components)
            {
                if (part.Component == com)
                    return part;
            }
            return null;
        }
    }
    #endregion
}
