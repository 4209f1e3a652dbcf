/*
 * Renders a scoreboard texture for a simulated mesh entity. On each simulation Update the base
 * entity updates first, then any pending pose change is applied to the parent entity, and the
 * board bitmap is redrawn in one of two layouts chosen by FieldType. Team names, scores, found-gem
 * markers, unload strings and the game time are set through the public properties and painted with
 * GDI+ onto the resource bitmap. Its pixels are then channel-swapped and copied into one of two
 * alternating XNA textures assigned to the first mesh. Initialize must run before Update so those
 * textures exist, and Dispose releases them.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using Microsoft.Ccr.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Robotics.PhysicalModel;
using Microsoft.Robotics.Simulation;
using Microsoft.Robotics.Simulation.Engine;
using Microsoft.Robotics.Simulation.Physics;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using Rectangle = System.Drawing.Rectangle;
using System.Collections.Generic;
namespace CS.Rescue.Lib
{
    /// <summary>
    /// We show 5 styles with this custom entity:
    /// 1. This class is [DataContract] per the guidelines outlined in this SDK.
    /// 2. It derives from [TriangleMeshEnvironmentEntity], which derives from [EnvironmentEntity].
    /// 3. The surface editor is specified with the [Editor] method as in [CubeEntity].
    /// 4. This class added properties that would appear in the MSDS runtime. Notice the additional [DataMember].
    /// 5. We extend the Initialize and Update methods found in [TriangleMeshEnvironmentEntity].
    /// </summary>
    [DataContract]
    [Editor(typeof(GenericObjectEditor), typeof(UITypeEditor))]
    public class TM_Scoreboard : TriangleMeshEnvironmentEntity
    {
        #region Private Fields

        /// <summary>
        /// Board size in meters, stored for the Width and Height properties.
        /// </summary>
        private float _width = 0;
        private float _height = 0;
        /// <summary>
        /// Pose requested by ReplaceMyPose; MyUpdate copies it onto Parent on the next Update while
        /// _bRepalce is set.
        /// </summary>
        private Vector3 _newPosition;
        private Vector3 _newRotation;
        /// <summary>
        /// We want a nickname.
        /// </summary>
        private string _nickname;

        /// <summary>
        /// Number of gem slots drawn per team in the FieldType 1 layout; slots past the found count
        /// are drawn as gray hollow circles.
        /// </summary>
        private const int MaxGem = 6;
        #endregion


        private int _MyID;

        private int _textureWidth = 32;
        private int _textureHeight = 32;

        /// <summary>
        /// Set by ReplaceMyPose and cleared by MyUpdate only after both Parent assignments succeed,
        /// so a pose assignment that throws is tried again on every frame.
        /// </summary>
        private bool _bRepalce = false;

        /// <summary>
        /// Reported by GetPlayState; while it equals Wating, each call to GetPlayState increases
        /// WaitCount.
        /// </summary>
        private PlayState play_state = PlayState.Stop;
        /// <summary>
        /// Counts consecutive GetPlayState calls made while waiting; the first call in any other
        /// state resets it to 0.
        /// </summary>
        public int WaitCount = 0;

        #region Constructor
        /// <summary>
        /// Empty constructor. This is used by the DSS Manifest-loading. Strongly recommend
        /// that this is included.
        /// </summary>
        public TM_Scoreboard()
            : base()
        {
        }

        public TM_Scoreboard(Microsoft.Robotics.PhysicalModel.Vector3 initialPos, string meshResource, Shape physicsShape)
            : base(initialPos, meshResource, physicsShape)
        {

        }
        #endregion

        #region Public Interface

        /// <summary>
        /// Width of the Board in meters.
        /// </summary>
        [DataMember]
        public float Width
        {
            get { return _width; }
            set { _width = value; }
        }

        /// <summary>
        /// Height of the Board in meters.
        /// </summary>
        [DataMember]
        public float Height
        {
            get { return _height; }
            set { _height = value; }
        }

        /// <summary>
        /// The texture width of the board
        /// </summary>
        [DataMember]
        public int TextureWidth
        {
            get { return _textureWidth; }
            set { _textureWidth = value; }
        }

        /// <summary>
        /// The texture height of the board
        /// </summary>
        [DataMember]
        public int TextureHeight
        {
            get { return _textureHeight; }
            set { _textureHeight = value; }
        }

        public void Init(string BackgoundBMP)
        {
        }

        /// <summary>
        /// Hooked into the Dss.Runtime when the SimulationService is restarted,
        /// when manifests are reloaded, etc. This allows for any state to be preserved
        /// and used to re-create GPU state on the graphics card.
        /// </summary>
        /// <param name="device">The graphics device maintained by Microsoft.Robotics.Simulation.Engine.</param>
        public override void Initialize(GraphicsDevice device, PhysicsEngine physicsEngine)
        {
            // Both textures take the resource bitmap's size so that the Width*Height pixel buffer
            // built in the update methods fills them exactly.
            try
            {
                //First create a blank texture and then assign it.
                Frame1 = new Texture2D(device, CS.Rescue.Lib.Properties.Resources.ScoreBoardPNG.Width, CS.Rescue.Lib.Properties.Resources.ScoreBoardPNG.Height);
                Frame2 = new Texture2D(device, CS.Rescue.Lib.Properties.Resources.ScoreBoardPNG.Width, CS.Rescue.Lib.Properties.Resources.ScoreBoardPNG.Height);

                // Cleared here so the text of an earlier failure does not persist once
                // initialization gets this far.
                InitError = string.Empty;

                // Base initialization runs after the textures are made, and the mesh material
                // below is touched only after it has returned.
                base.Initialize(device, physicsEngine);

                //fix artifacts on the robot
                base.Meshes[0].RenderingMaterials[0].DiffuseColor = new ColorValue(.8f, .8f, .8f, 1.0f);
            }
            catch (Exception e)
            {
                // On any failure the entity is marked uninitialized and the exception text is kept
                // in InitError instead of being thrown.
                HasBeenInitialized = false;
                InitError = e.ToString();
            }
        }

        /// <summary>
        /// Applies a pending pose and then redraws the board; called from Update after the base
        /// update.
        /// </summary>
        private void MyUpdate(FrameUpdate update)
        {
            try
            {
                if (_bRepalce)
                {
                    Parent.Position = _newPosition;
                    Parent.Rotation = _newRotation;
                    this._bRepalce = false;
                }

                // FieldType 1 selects the throttled single-row layout; any other value, including
                // the default 2, selects the two-row layout that redraws every frame.
                if (FieldType == 1)
                    UpdateFieldNormal(update);
                else
                    UpdateFieldSuper(update);
            }
            catch (Exception e)
            {
                // Drawing or pose errors are recorded and swallowed so the simulation frame
                // continues; the mesh keeps whatever texture it last had.
                InitError = e.ToString();
            }
        }

        /// <summary>
        /// Update executes each cycle. The FrameUpdate comes from the Simulation Engine, and is a default
        /// way to pass simulation time and ElapsedTime to the update loop.
        /// </summary>
        /// <param name="update">Holds time that can be captured (FrameUpdate.ElapsedTime)</param>
        public override void Update(FrameUpdate update)
        {
            // Base update runs first, then the board-specific work.
            base.Update(update);
            MyUpdate(update);
        }

        /// <summary>
        /// Only records the pose; it takes effect on the entity's Parent during the next Update,
        /// not immediately.
        /// </summary>
        public void ReplaceMyPose(Vector3 pos, Vector3 rot)
        {
            _newPosition = pos;
            _newRotation = rot;
            this._bRepalce = true;
        }

        /// <summary>
        /// Returns play_state and, through wait_count, how many consecutive calls have seen Wating:
        /// three calls while waiting give 1, 2 and 3, and a call in any other state gives 0.
        /// </summary>
        public PlayState GetPlayState(ref int wait_count)
        {
            if (play_state == PlayState.Wating)
            {
                ++WaitCount;
            }
            else
                WaitCount = 0;
            wait_count = WaitCount;
            return play_state;

        }

        /// <summary>
        /// A Nickname for this entity.
        /// </summary>
        [DataMember]
        public string nickname
        {
            get { return _nickname; }
            set { _nickname = value; }
        }
        /// <summary>
        /// Returns the nickname if one is specified, otherwise the entity's name.
        /// </summary>
        /// <returns>String name for this object</returns>
        public override string ToString()
        {
            // Name fallback order is nickname, then EntityState.Name, then the base ToString.
            if (_nickname != null)
                return _nickname;
            else if (EntityState.Name != null)
                return EntityState.Name;

            return base.ToString();
        }

        /// <summary>
        /// The font family for the drawing string
        /// </summary>
        [DataMember]
        public string FontFamily
        {
            get { return _fontFamily; }
            set { _fontFamily = value; }
        }

        /// <summary>
        /// The font size for the drawing string
        /// </summary>
        [DataMember]
        public float FontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; }
        }
        /// <summary>
        /// My ID 
        /// </summary>
        [DataMember]
        public int MyID
        {
            get { return _MyID; }
            set { _MyID = value; }
        }

        /// <summary>
        /// The drawing team name for team BLUE
        /// </summary>
        [DataMember]
        public string BlueTeamName
        {
            get { return _BlueTeamName; }
            set { _BlueTeamName = value; }
        }

        /// <summary>
        /// The drawing team name for team RED
        /// </summary>
        [DataMember]
        public string RedTeamName
        {
            get { return _RedTeamName; }
            set { _RedTeamName = value; }
        }
        

        /// <summary>
        /// The drawing score for team BLUE
        /// </summary>
        [DataMember]
        public string BlueScore
        {
            get { return _BlueScore; }
            set { _BlueScore = value; }
        }
            
        /// <summary>
        /// The drawing score for team RED
        /// </summary>
        [DataMember]
        public string RedScore
        {
            get { return _RedScore; }
            set { _RedScore = value; }
        }

        /// <summary>
        /// The blue group A unload string 
        /// </summary>
        [DataMember]
        public string BlueA_LoadString
        {
            get { return _BlueA_LoadString; }
            set { _BlueA_LoadString = value; }
        }

        /// <summary>
        /// The red group A unload string 
        /// </summary>
        [DataMember]
        public string RedA_LoadString
        {
            get { return _RedA_LoadString; }
            set { _RedA_LoadString = value; }
        }

        /// <summary>
        /// The blue group B unload string 
        /// </summary>
        [DataMember]
        public string BlueB_LoadString
        {
            get { return _BlueB_LoadString; }
            set { _BlueB_LoadString = value; }
        }

        /// <summary>
        /// The red group B unload string 
        /// </summary>
        [DataMember]
        public string RedB_LoadString
        {
            get { return _RedB_LoadString; }
            set { _RedB_LoadString = value; }
        }

        
        /// <summary>
        /// Red found gems list
        /// </summary>
        [DataMember]
        public List<GemType> RedA_FoundGems
        {
            get { return _RedA_FoundGems; }
            // Replaces the list object itself; the draw loops read Count and items from whatever
            // list is assigned here on each refresh.
            set { _RedA_FoundGems = value; }
        }

        /// <summary>
        /// Blue found gems list
        /// </summary>
        [DataMember]
        public List<GemType> BlueA_FoundGems
        {
            get { return _BlueA_FoundGems; }
            set { _BlueA_FoundGems = value; }
        }

        /// <summary>
        /// Red found gems list
        /// </summary>
        [DataMember]
        public List<GemType> RedB_FoundGems
        {
            get { return _RedB_FoundGems; }
            set { _RedB_FoundGems = value; }
        }

        /// <summary>
        /// Blue found gems list
        /// </summary>
        [DataMember]
        public List<GemType> BlueB_FoundGems
        {
            get { return _BlueB_FoundGems; }
            set { _BlueB_FoundGems = value; }
        }

        /// <summary>
        /// The current time which robot detected
        /// </summary>
        [DataMember]
        public string CurTime
        {
            get { return _CurTime; }
            set { _CurTime = value; }
        }


        /// <summary>
        /// The game running time(game duration/game start time)
        /// </summary>
        [DataMember]
        public string GameTime
        {
            get { return _GameTime; }
            set { _GameTime = value; }
        }

        /// <summary>
        /// game field type
        /// </summary>
        [DataMember]
        public int FieldType
        {
            get { return _FieldType; }
            // Read on every Update, so a change switches the layout on the next frame.
            set { _FieldType = value; }
        }

        /// <summary>
        /// Brush for an A-level found gem: basic gems get their own color, both Super kinds Violet,
        /// both SuperPlus kinds Orange, and None, End or any other value Black.
        /// </summary>
        System.Drawing.Brush GetBrush(GemType type)
        {
            switch (type)
            {
                case GemType.Black:
                    return System.Drawing.Brushes.Black;
                case GemType.Cyan:
                    return System.Drawing.Brushes.Cyan;
                case GemType.Red:
                    return System.Drawing.Brushes.Red;
                case GemType.SuperBlue:
                case GemType.SuperRed:
                    return System.Drawing.Brushes.Violet;
                case GemType.SuperPlusBlue:
                case GemType.SuperPlusRed:
                    return System.Drawing.Brushes.Orange;
                default:
                    return System.Drawing.Brushes.Black;
            }
        }

        /// <summary>
        /// B-level variant of GetBrush: basic gems use lighter shades (DarkGray, LightCyan,
        /// LightPink) so B markers differ from A markers; the Super, SuperPlus and default cases
        /// match GetBrush.
        /// </summary>
        System.Drawing.Brush GetBrushB(GemType type)
        {
            switch (type)
            {
                case GemType.Black:
                    return System.Drawing.Brushes.DarkGray;
                case GemType.Cyan:
                    return System.Drawing.Brushes.LightCyan;
                case GemType.Red:
                    return System.Drawing.Brushes.LightPink;
                case GemType.SuperBlue:
                case GemType.SuperRed:
                    return System.Drawing.Brushes.Violet;
                case GemType.SuperPlusBlue:
                case GemType.SuperPlusRed:
                    return System.Drawing.Brushes.Orange;
                default:
                    return System.Drawing.Brushes.Black;
            }
        }

        /// <summary>
        /// Redraws the FieldType 1 layout at most every half second: one row of MaxGem gem slots
        /// per team, an unload string beside it, and the game time colored by GameStatus.
        /// </summary>
        void UpdateFieldNormal(FrameUpdate update)
        {
            // Elapsed time accumulates until it reaches 0.5 s. With the initial 0.6 the first call
            // draws at once; after that, frames of 0.125 s draw on every fourth frame, because the
            // total reaches exactly 0.5.
            nextUpdate += update.ElapsedTime;
            if (nextUpdate < 0.5) return;
            nextUpdate = 0;

            // Drawing starts from the ScoreBoardPNG resource; a null resource skips this refresh,
            // and the bitmap is disposed at the end of the method.
            Bitmap b = CS.Rescue.Lib.Properties.Resources.ScoreBoardPNG;
            if (null == b) return;

            Graphics gg = Graphics.FromImage(b);
            Font ff = new Font(_fontFamily, _fontSize);
           
            // sf centers text in its rectangle; sf2 anchors the unload strings at the top-left of
            // theirs.
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;

            StringFormat sf2 = new StringFormat();
            sf2.Alignment = StringAlignment.Near;
            sf2.LineAlignment = StringAlignment.Near;
            
            //team name
            ff.Dispose();
            // Each section disposes the previous font and creates one at its own size: with the
            // default 20 pt, names use 20, scores 40, gem markers 38, unload strings 24 and the
            // time 26.
            ff = new Font(_fontFamily, _fontSize);
            // Blue's column spans x 0 to 320; red's sections below reuse the same layout shifted
            // right by 712.
            gg.DrawString(_BlueTeamName, ff, Brushes.Blue, new Rectangle(0, 60, 320, 80), sf);

            //score
            ff.Dispose();
            ff = new Font(_fontFamily, _fontSize+20);
            gg.DrawString(_BlueScore, ff, Brushes.Blue, new Rectangle(0, 110, 320, 80), sf);

            //a-level gems
            ff.Dispose();
            ff = new Font(_fontFamily, _fontSize + 18);
            // Found gems are drawn as filled circles in list order, with slot i at x = 10 + i*28
            // (slot 3 at 94). The next loop fills the remaining slots up to MaxGem with gray
            // hollow circles, and draws none when six or more gems are found.
            for (int i = 0; i < BlueA_FoundGems.Count; i++)
            {
                gg.DrawString("●", ff, GetBrush(BlueA_FoundGems[i]), new Rectangle(10 + i * 28, 160, 40, 80), sf);
            }
            for (int i = BlueA_FoundGems.Count; i < MaxGem; i++)
            {
                gg.DrawString("○", ff, Brushes.Gray, new Rectangle(10 + i * 28, 160, 40, 80), sf);
            }

            //a-level unloading blocks
            ff.Dispose();
            ff = new Font(_fontFamily, _fontSize + 4);
            // The unload string is left-aligned from x 150 in a 170-wide box, so it ends at the
            // column's right edge of 320.
            gg.DrawString(_BlueA_LoadString, ff, Brushes.Blue, new Rectangle(150, 160, 170, 80), sf2);
      
            //team name
            ff.Dispose();
            ff = new Font(_fontFamily, _fontSize);
            // Red's name and score boxes start at 712, and its gem slots at 722 + i*28, which is
            // blue's 10 + i*28 shifted by 712.
            gg.DrawString(_RedTeamName, ff, Brushes.Red, new Rectangle(712, 60, 320, 80), sf);
                       
            //score
            ff.Dispose();
            ff = new Font(_fontFamily, _fontSize + 20);
            gg.DrawString(_RedScore, ff, Brushes.Red, new Rectangle(712, 110, 320, 80), sf);

            ff.Dispose();
            ff = new Font(_fontFamily, _fontSize + 18);
            for (int i = 0; i < RedA_FoundGems.Count; i++)
            {
                gg.DrawString("●", ff, GetBrush(RedA_FoundGems[i]), new Rectangle(722 + i * 28, 160, 40, 80), sf);
            }
            for (int i = RedA_FoundGems.Count; i < MaxGem; i++)
            {
                gg.DrawString("○", ff, Brushes.Gray, new Rectangle(722 + i * 28, 160, 40, 80), sf);
            }
            
            ff.Dispose();
            ff = new Font(_fontFamily, _fontSize + 4);
            // 862 is blue's 150 shifted by 712.
            gg.DrawString(_RedA_LoadString, ff, Brushes.Red, new Rectangle(862, 160, 170, 80), sf2);

            ff.Dispose();
            ff = new Font(_fontFamily, _fontSize+6);
            // Time color follows GameStatus: 0 gives SpringGreen, 1 gives Chocolate, and anything
            // else gives Violet.
            if(GameStatus == 0)
                 gg.DrawString(_GameTime, ff, Brushes.SpringGreen, new Rectangle(305, 150, 420, 80), sf);
            else if (GameStatus == 1)
                 gg.DrawString(_GameTime, ff, Brushes.Chocolate, new Rectangle(305, 150, 420, 80), sf);
            else
                 gg.DrawString(_GameTime, ff, Brushes.Violet, new Rectangle(305, 150, 420, 80), sf);
            

            // All GDI+ objects, the Graphics included, are released before the bitmap's bits are
            // locked and read.
            ff.Dispose();
            sf.Dispose();
            sf2.Dispose();
            gg.Dispose();

            // One uint per pixel. The loop below reads the locked bits as one contiguous 32-bit
            // array, so it needs a 4-byte pixel format with no row padding.
            uint[] buffer = new uint[b.Width * b.Height];
            System.Drawing.Imaging.BitmapData data = b.LockBits(new Rectangle(0, 0, b.Width, b.Height),
            System.Drawing.Imaging.ImageLockMode.ReadOnly, b.PixelFormat);
            unsafe
            {
                uint* ptr = (uint*)data.Scan0;
                for (int i = 0; i < buffer.Length; i++)
                {
                    // Exchanges the lowest and third bytes and keeps the other two, swapping red
                    // and blue of a GDI+ 32-bit pixel: 0xFF112233 becomes 0xFF332211.
                    buffer[i] = (ptr[i] & 0x000000FF) << 16 | ptr[i] & 0x0000FF00 | (ptr[i] & 0x00FF0000) >> 16 | ptr[i] & 0xFF000000;
                }
            }
            b.UnlockBits(data);
            b.Dispose();

            // Textures alternate by refresh count, so the one being filled is not the one
            // currently on the mesh; the first refresh (count 1) fills Frame2, and the second
            // fills Frame1.
            frame_count++;
            if ((frame_count % 2) == 0)
            {
                Frame1.SetData(buffer);
                Meshes[0].Textures[0] = Frame1;
            }
            else
            {
                Frame2.SetData(buffer);
                Meshes[0].Textures[0] = Frame2;
            }
        }

        /// <summary>
        /// Redraws the two-row layout on every call, with no half-second throttle: an A row and a B
        /// row of gem markers and unload strings per team, and the time always in Violet.
        /// </summary>
        void UpdateFieldSuper(FrameUpdate update)
        {
            // Only one hollow placeholder per row, so a row with any found gem shows no
            // placeholder.
            int max_gems = 1;
            
            Bitmap b = CS.Rescue.Lib.Properties.Resources.ScoreBoardPNG;
            if (null == b) return;

            Graphics gg = Graphics.FromImage(b);
            Font ff = new Font(_fontFamily, _fontSize);
            

            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;

            StringFormat sf2 = new StringFormat();
            sf2.Alignment = StringAlignment.Near;
            // Unlike the normal layout, unload strings here are vertically centered in their
            // boxes.
            sf2.LineAlignment = StringAlignment.Center;
            //team name
            ff.Dispose();
            ff = new Font(_fontFamily, _fontSize);
            // Rows are packed tighter than in the normal layout: names at y 60, scores at 106, the
            // A row at 136 and the B row at 166.
            gg.DrawString(_BlueTeamName, ff, Brushes.Blue, new Rectangle(0, 60, 320, 60), sf);

            //score
            ff.Dispose();
            ff = new Font(_fontFamily, _fontSize + 20);
            gg.DrawString(_BlueScore, ff, Brushes.Blue, new Rectangle(0, 106, 320, 60), sf);

            //A-LEVEL gems
            ff.Dispose();
            ff = new Font(_fontFamily, _fontSize + 18);
            for (int i = 0; i < BlueA_FoundGems.Count; i++)
            {
                // A-level slot i sits at x = 106 + i*28, so a second blue gem lands at 134; the B
                // row uses the same x positions at y 166.
                gg.DrawString("●", ff, GetBrush(BlueA_FoundGems[i]), new Rectangle(106 + i * 28, 136, 40, 80), sf);
            }
            for (int i = _BlueA_FoundGems.Count; i < max_gems; i++)
            {
                gg.DrawString("○", ff, Brushes.Gray, new Rectangle(106 + i * 28, 136, 40, 80), sf);
            }
           
            ff.Dispose();
            ff = new Font(_fontFamily, _fontSize + 4);
            // The A unload string starts at x 148, just past the first gem slot's 40-wide box at
            // 106.
            gg.DrawString(_BlueA_LoadString, ff, Brushes.Blue, new Rectangle(148, 136, 170, 80), sf2);

            //B-LEVEL
            ff.Dispose();
            ff = new Font(_fontFamily, _fontSize + 18);
            for (int i = 0; i < _BlueB_FoundGems.Count; i++)
            {
                // B-level markers use GetBrushB, so they show lighter than A-level markers of the
                // same type.
                gg.DrawString("●", ff, GetBrushB(BlueB_FoundGems[i]), new Rectangle(106 + i * 28, 166, 40, 80), sf);
            }
            for (int i = _BlueB_FoundGems.Count; i < max_gems; i++)
            {
                gg.DrawString("○", ff, Brushes.Gray, new Rectangle(106 + i * 28, 166, 40, 80), sf);
            }

            ff.Dispose();
            ff = new Font(_fontFamily, _fontSize + 4);
            // B unload strings use the light team colors to match their markers.
            gg.DrawString(_BlueB_LoadString, ff, Brushes.LightBlue, new Rectangle(148, 166, 170, 80), sf2);

            //------- red ------
            //team name
            ff.Dispose();
            ff = new Font(_fontFamily, _fontSize);
            // Red mirrors blue shifted by 712: gem slots at 818 = 106 + 712, and unload strings at
            // 860 = 148 + 712.
            gg.DrawString(_RedTeamName, ff, Brushes.Red, new Rectangle(712, 60, 320, 60), sf);

            //score
            ff.Dispose();
            ff = new Font(_fontFamily, _fontSize + 20);
            gg.DrawString(_RedScore, ff, Brushes.Red, new Rectangle(712, 106, 320, 60), sf);

            //A-LEVEL gems
            ff.Dispose();
            ff = new Font(_fontFamily, _fontSize + 18);
            for (int i = 0; i < RedA_FoundGems.Count; i++)
            {
                gg.DrawString("●", ff, GetBrush(RedA_FoundGems[i]), new Rectangle(818 + i * 28, 136, 40, 80), sf);
            }
            for (int i = RedA_FoundGems.Count; i < max_gems; i++)
            {
                gg.DrawString("○", ff, Brushes.Gray, new Rectangle(818 + i * 28, 136, 40, 80), sf);
            }
           
            ff.Dispose();
            ff = new Font(_fontFamily, _fontSize + 4);
            gg.DrawString(_RedA_LoadString, ff, Brushes.Red, new Rectangle(860, 136, 170, 80), sf2);

            //B-LEVEL
            ff.Dispose();
            ff = new Font(_fontFamily, _fontSize + 18);
            for (int i = 0; i < RedB_FoundGems.Count; i++)
            {
                gg.DrawString("●", ff, GetBrushB(RedB_FoundGems[i]), new Rectangle(818 + i * 28, 166, 40, 80), sf);
            }
            for (int i = RedB_FoundGems.Count; i < max_gems; i++)
            {
                gg.DrawString("○", ff, Brushes.Gray, new Rectangle(818 + i * 28, 166, 40, 80), sf);
            }
           
            ff.Dispose();
            ff = new Font(_fontFamily, _fontSize + 4);
            gg.DrawString(_RedB_LoadString, ff, Brushes.LightPink, new Rectangle(860, 166, 170, 80), sf2);

            //time
            ff.Dispose();
            ff = new Font(_fontFamily, _fontSize + 6);
            // The time box here is narrower than in the normal layout, and its color does not
            // depend on GameStatus.
            gg.DrawString(_GameTime, ff, Brushes.Violet, new Rectangle(325, 150, 380, 80), sf);

            ff.Dispose();
            sf.Dispose();
            sf2.Dispose();
            gg.Dispose();

            // Same pixel copy and red/blue swap as UpdateFieldNormal, holding each pixel in c so
            // it is read once.
            uint[] buffer = new uint[b.Width * b.Height];
            System.Drawing.Imaging.BitmapData data = b.LockBits(new Rectangle(0, 0, b.Width, b.Height),
            System.Drawing.Imaging.ImageLockMode.ReadOnly, b.PixelFormat);
            unsafe
            {
                uint* ptr = (uint*)data.Scan0;
                uint c;
                for (int i = 0; i < buffer.Length; i++)
                {
                    c = ptr[i];
                    buffer[i] = (c & 0x000000FF) << 16 | c & 0x0000FF00 | (c & 0x00FF0000) >> 16 | c & 0xFF000000;
                }
            }
            b.UnlockBits(data);
            b.Dispose();

            // Same Frame1/Frame2 alternation as the normal layout, sharing frame_count with it.
            frame_count++;
            if ((frame_count % 2) == 0)
            {
                Frame1.SetData(buffer);
                Meshes[0].Textures[0] = Frame1;
            }
            else
            {
                Frame2.SetData(buffer);
                Meshes[0].Textures[0] = Frame2;
            }
        }

        /// <summary>
        /// Frees both board textures, either of which may be null when Initialize failed before
        /// creating it, and then disposes the base entity.
        /// </summary>
        public override void Dispose()
        {
            if (Frame1 != null)
                Frame1.Dispose();
            if (Frame2 != null)
                Frame2.Dispose();
            base.Dispose();
        }
        #endregion
        #region Private Fields

        /// <summary>
        /// Defaults shown until the properties are set; every redraw reads these fields again.
        /// </summary>
        private string _fontFamily = "Arial Black";
        private float _fontSize = 20;
        private string _BlueTeamName = "Blue";
        private string _RedTeamName = "Red";
        private string _BlueScore = "100";
        private string _RedScore = "100";
        private string _BlueA_LoadString = " : 0";
        private string _RedA_LoadString = " : 0";
        private string _BlueB_LoadString = " : 0";
        private string _RedB_LoadString = " : 0";
        /// <summary>
        /// Found-gem lists drawn in order, where each list's Count decides how many filled circles
        /// appear in its row.
        /// </summary>
        private List<GemType> _RedA_FoundGems = new List<GemType>();
        private List<GemType> _BlueA_FoundGems = new List<GemType>();
        private List<GemType> _RedB_FoundGems = new List<GemType>();
        private List<GemType> _BlueB_FoundGems = new List<GemType>();
        private string _CurTime;
        private string _GameTime;
        /// <summary>
        /// The default of 2 selects the two-row layout; set 1 for the throttled single-row one.
        /// </summary>
        private int _FieldType = 2;

        /// <summary>
        /// Starts above the 0.5 s threshold so the first normal-layout update draws at once.
        /// </summary>
        double nextUpdate = 0.6;

        /// <summary>
        /// Pair of textures alternated by frame_count; they are created in Initialize and released
        /// in Dispose.
        /// </summary>
        Texture2D Frame1 = null;
        Texture2D Frame2 = null;
        int frame_count = 0;
        /// <summary>
        /// Chooses the time color in the normal layout only; the two-row layout ignores it.
        /// </summary>
        public int GameStatus = 0;
      
        #endregion

    }
}
