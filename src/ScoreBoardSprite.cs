/*
 * Renders a scoreboard as a flat textured quad in the simulation. Initialize builds the mesh and
 * three textures, and each Update may redraw team names, scores, found-gem markers, load strings
 * and game time onto the ScoreBoardPNG resource bitmap with GDI+, copy its pixels into one of two
 * textures and bind that texture to the mesh. FieldType picks between two layouts: the normal one
 * redraws at most every half second and the super one on every update. Callers change the display
 * by setting the public strings, lists and status fields and waiting for the next redraw, and pose
 * replacements are likewise queued and applied inside the update loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Robotics.Simulation;
using Microsoft.Robotics.Simulation.Engine;
using Microsoft.Robotics.Simulation.Physics;
using Microsoft.Robotics.PhysicalModel;
using Microsoft.Dss.Core.Attributes;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Imaging;
using CS.Rescue.Lib.Properties;

namespace CS.Rescue.Lib
{
    [DataContract]
    [Editor(typeof(GenericObjectEditor), typeof(UITypeEditor))]
    public class ScoreBoardSprite : VisualEntity
    {
        /// <summary>
        /// Width of image in meters
        /// </summary>
        private float _width;
        [DataMember]
        public float Width
        {
            get { return _width; }
            set { _width = value; }
        }

        /// <summary>
        /// Height of image in meters
        /// </summary>
        private float _height;
        [DataMember]
        public float Height
        {
            get { return _height; }
            set { _height = value; }
        }

        /// <summary>
        /// Default texture size in pixels; Initialize sets both dimensions to 128 if either one is
        /// zero.
        /// </summary>
        private int _textureWidth = 32;
        [DataMember]
        public int TextureWidth
        {
            set { _textureWidth = value; }
            get { return _textureWidth; }
        }

        private int _textureHeight = 32;
        [DataMember]
        public int TextureHeight
        {
            set { _textureHeight = value; }
            get { return _textureHeight; }
        }
        /// <summary>
        /// Center of pivot, see <see cref="SpritePivotType"/>
        /// </summary>
        private SpritePivotType _pivotType;
        [DataMember]
        public SpritePivotType PivotType
        {
            get { return _pivotType; }
            set { _pivotType = value; }
        }

        /// <summary>
        /// How to position the entity, see <see cref="SpritePositioningType"/>
        /// </summary>
        private SpritePositioningType _positioningType;
        [DataMember]
        public SpritePositioningType PositioningType
        {
            get { return _positioningType; }
            set { _positioningType = value; }
        }
        /// <summary>
        /// _bRepalce marks a pose queued by ReplaceMyPose; MyUpdate copies _newPosition and
        /// _newRotation onto the parent and then clears the flag.
        /// </summary>
        private bool _bRepalce = false;
        private Microsoft.Xna.Framework.Vector3 _newPosition;
        private Microsoft.Xna.Framework.Vector3 _newRotation;

        /// <summary>
        /// Starts at Stop and is read by GetPlayState.
        /// </summary>
        private PlayState play_state = PlayState.Stop;
    /// <summary>
    /// Counts consecutive GetPlayState calls made while play_state is Wating.
    /// </summary>
    public int WaitCount = 0;

        public ScoreBoardSprite()
        {
        }

        /// <summary>
        /// Positioning defaults to Relative; the texture size keeps the 32 by 32 field defaults.
        /// </summary>
        public ScoreBoardSprite(float width, float height, SpritePivotType pivot, Microsoft.Robotics.PhysicalModel.Vector3 initialPos)
        {
            State.Pose.Position = initialPos;
            this._width = width;
            this._height = height;
            this._pivotType = pivot;
            this._positioningType = SpritePositioningType.Relative;
        }

        /// <summary>
        /// Chains to the four-argument constructor and then overrides the positioning mode.
        /// </summary>
        public ScoreBoardSprite(float width, float height, string bitmapFile, SpritePivotType pivot, Microsoft.Robotics.PhysicalModel.Vector3 initialPos, SpritePositioningType positioning)
            : this(width, height, pivot, initialPos)
        {
            this.PositioningType = positioning;
        }

        /// <summary>
        /// Same as the four-argument form, but also sets the pixel size of the backing textures.
        /// </summary>
        public ScoreBoardSprite(float width, float height, int textureWidth, int textureHeight, SpritePivotType pivot, Microsoft.Robotics.PhysicalModel.Vector3 initialPos)
        {
            State.Pose.Position = initialPos;
            this._width = width;
            this._height = height;
            this._textureWidth = textureWidth;
            this._textureHeight = textureHeight;
            this._pivotType = pivot;
            this._positioningType = SpritePositioningType.Relative;
        }

        public ScoreBoardSprite(float width, float height, int textureWidth, int textureHeight, SpritePivotType pivot, Microsoft.Robotics.PhysicalModel.Vector3 initialPos, SpritePositioningType positioning)
            : this(width, height, textureWidth, textureHeight, pivot, initialPos)
        {
            this.PositioningType = positioning;
        }
        /// <summary>
        /// Performs initialization after de-serialization from disk
        /// </summary>
        /// <param name="device">graphics device</param>
        /// <param name="physicsEngine">Physics engine</param>
        public override void Initialize(GraphicsDevice device, PhysicsEngine physicsEngine)
        {
            try
            {
                // Clears any earlier error so InitError only reflects this attempt.
                this.InitError = string.Empty;
                // Both dimensions become 128 even when only one of them was zero.
                if (_textureWidth == 0 || _textureHeight == 0)
                {
                    _textureHeight = 128;
                    _textureWidth = 128;
                }
                // Creates the quad of _width by _height meters; later code addresses it as
                // Meshes[0].
                Meshes.Add(new VisualEntityMesh(device, this._width, this._height));

                // Diffuse, emissive and specular get zero RGB with 255 alpha, and only the ambient
                // color has all components at 255.
                ColorValue color = new ColorValue(0, 0, 0, 255);
                Meshes[0].RenderingMaterials[0].DiffuseColor = color;
                Meshes[0].RenderingMaterials[0].EmissiveColor = color;
                Meshes[0].RenderingMaterials[0].SpecularColor = color;
                Meshes[0].RenderingMaterials[0].AmbientColor = new ColorValue(255, 255, 255, 255);

                Texture2D texture;
                texture = new Texture2D(device, _textureWidth, _textureHeight);
                // One uint per pixel, all set to one constant, so the quad shows a uniform texture
                // until the first redraw.
                uint[] data = new uint[_textureWidth * _textureHeight];
                for (int i = 0; i < _textureWidth * _textureHeight; ++i)
                    data[i] = 0xff00ff00;
                texture.SetData(data);

                // Two textures of the same size that the redraw methods fill alternately, both
                // pre-filled with the same data.
                Frame1 = new Texture2D(device, _textureWidth, _textureHeight);
                Frame2 = new Texture2D(device, _textureWidth, _textureHeight);

                Frame1.SetData(data);
                Frame2.SetData(data);

                Meshes[0].Textures[0] = texture;

                // Adds Translucent to the existing flags before base initialization.
                Flags |= Microsoft.Robotics.Simulation.Engine.VisualEntityProperties.Translucent;
                base.Initialize(device, physicsEngine);
                HasBeenInitialized = true;
            }
            catch (Exception e)
            {
                // A failed initialization is recorded in InitError rather than thrown, and
                // HasBeenInitialized stays false.
                HasBeenInitialized = false;
                InitError = e.ToString();
            }

        }
        /// <summary>
        /// Runs after the base update. It first applies a pose queued by ReplaceMyPose to the
        /// parent entity, then redraws with the layout chosen by FieldType, where only 1 selects
        /// the normal layout and any other value the super one. Exceptions from either step are
        /// stored in InitError so the update loop keeps running.
        /// </summary>
        private void MyUpdate(FrameUpdate update)
        {
            try
            {
                if (_bRepalce)
                {
                    // This writes the parent's pose, not the sprite's own; with a null Parent this
                    // throws and the message lands in InitError.
                    this.Parent.Position = _newPosition;
                    this.Parent.Rotation = _newRotation;
                    _bRepalce = false;
                }

                if (FieldType == 1)
                    UpdateFieldNormal(update);
                else
                    UpdateFieldSuper(update);
            }
            catch (Exception e)
            {
                InitError = e.ToString();
            }
        }
        /// <summary>
        /// For Absolute positioning, and for any unlisted mode, Parent is cleared around
        /// base.Update so the base update runs as if the sprite had no parent. It is then restored
        /// from oldParent before MyUpdate, which needs it for queued pose changes. In the Relative
        /// case spritePos is transformed by the parent's world matrix.
        /// </summary>
        public override void Update(FrameUpdate update)
        {
            Microsoft.Xna.Framework.Vector3 spritePos = TypeConversion.ToXNA(State.Pose.Position);
            VisualEntity oldParent = Parent;

            switch (PositioningType)
            {
                case SpritePositioningType.Relative:
                    if (Parent != null)
                        spritePos = Microsoft.Xna.Framework.Vector3.Transform(spritePos, Parent.World);
                    break;

                case SpritePositioningType.Absolute:
                default:
                    Parent = null;
                    break;
            }


            base.Update(update);

            Parent = oldParent;
            MyUpdate(update);
            return;
        }
        /// <summary>
        /// Replaces the pose of entity after contact modification, must be called from within the update loop only
        /// </summary>
        /// <param name="pos">Position</param>
        /// <param name="rot">Rotation</param>
        public void ReplaceMyPose(Microsoft.Xna.Framework.Vector3 pos, Microsoft.Xna.Framework.Vector3 rot)
        {
            // Only stores the values; they take effect in the next MyUpdate, and a second call
            // before then overwrites the first.
            _newPosition = pos;
            _newRotation = rot;
            _bRepalce = true;
        }
        /// <summary>
        /// Returns play_state and reports through wait_count how many consecutive calls have seen
        /// the Wating state. For example, three calls while waiting give 1, 2 and 3, and any call
        /// in another state resets the count to 0.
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

        private string _nickname;
        [DataMember]
        public string nickname
        {
            get { return _nickname; }
            set { _nickname = value; }
        }

        /// <summary>
        /// Prefers nickname, then the entity name, then the base text; an empty nickname is still
        /// returned because only null is checked.
        /// </summary>
        public override string ToString()
        {
            if (_nickname != null)
                return _nickname;
            else if (this.EntityState.Name != null)
                return this.EntityState.Name;

            return base.ToString();
        }

        /// <summary>
        /// Every redraw creates its fonts from this family, so a change shows on the next redraw.
        /// </summary>
        private string _fontFamily = "Arial Black";
        [DataMember]
        public string FontFamily
        {
            get { return _fontFamily; }
            set { _fontFamily = value; }
        }
        /// <summary>
        /// Base size for all text: names use it as is, while scores, gem markers, load strings and
        /// game time add 20, 18, 4 and 6 points.
        /// </summary>
        private float _fontSize = 20;
        [DataMember]
        public float FontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; }
        }
        private int _MyID;
        [DataMember]
        public int MyID
        {
            get { return _MyID; }
            set { _MyID = value; }
        }
        /// <summary>
        /// Static, so it sets the number of gem slots in the normal layout for every scoreboard
        /// instance at once.
        /// </summary>
        static public int MaxGem=6;
        private string _BlueTeamName = "Blue";
        [DataMember]
        public string BlueTeamName
        {
            get { return _BlueTeamName; }
            set { _BlueTeamName = value; }
        }
        private string _RedTeamName = "Red";
        [DataMember]
        public string RedTeamName
        {
            get { return _RedTeamName; }
            set { _RedTeamName = value; }
        }
         /// <summary>
         /// Scores are kept as display strings and drawn as given; nothing here parses them.
         /// </summary>
         private string _BlueScore ="100";
         [DataMember]
         public string BlueScore
        {
            get { return _BlueScore; }
            set { _BlueScore = value; }
        }
        private string _RedScore = "100";
        [DataMember]
        public string RedScore
        {
            get { return _RedScore; }
            set { _RedScore = value; }
        }
        /// <summary>
        /// Drawn left-aligned beside the gem markers, with the leading space and colon as part of
        /// the shown text.
        /// </summary>
        private string _BlueA_LoadString = " : 0";
        [DataMember]
        public string BlueA_LoadString
        {
            get { return _BlueA_LoadString; }
            set { _BlueA_LoadString = value; }
        }
        private string _RedA_LoadString = " : 0";
        [DataMember]
        public string RedA_LoadString
        {
            get { return _RedA_LoadString; }
            set { _RedA_LoadString = value; }
        }
        /// <summary>
        /// Each entry becomes one filled marker colored by GetBrush, placed left to right in list
        /// order.
        /// </summary>
        private List<GemType> _RedA_FoundGems = new List<GemType>();
        [DataMember]
        public List<GemType> RedA_FoundGems
        {
            get { return _RedA_FoundGems; }
            set { _RedA_FoundGems = value; }
        }
        private List<GemType> _BlueA_FoundGems = new List<GemType>();
        [DataMember]
        public List<GemType> BlueA_FoundGems
        {
            get { return _BlueA_FoundGems; }
            set { _BlueA_FoundGems = value; }
        }
        private string _CurTime;
        [DataMember]
        public string CurTime
        {
            get { return _CurTime; }
            set { _CurTime = value; }
        }
        /// <summary>
        /// Drawn centered between the two teams in both layouts.
        /// </summary>
        private string _GameTime;
        [DataMember]
        public string GameTime
        {
            get { return _GameTime; }
            set { _GameTime = value; }
        }

        /// <summary>
        /// Maps a gem type to the fill color of its marker. Both Super variants share Violet, both
        /// SuperPlus variants share Orange, and any unlisted value falls back to Black.
        /// </summary>
        private System.Drawing.Brush GetBrush(GemType type)
        {
            switch (type)
            {
                case GemType.Black:
                    return Brushes.Black;
                case GemType.Cyan:
                    return Brushes.Cyan;
                case GemType.Red:
                    return Brushes.Red;
                case GemType.SuperBlue:
                case GemType.SuperRed:
                    return Brushes.Violet;
                case GemType.SuperPlusBlue:
                case GemType.SuperPlusRed:
                    return Brushes.Orange;
                default:
                    return Brushes.Black;
            }

        }
        /// <summary>
        /// Alternative palette with lighter shades for Black, Cyan and Red, and the same colors as
        /// GetBrush for the super types and the fallback.
        /// </summary>
        private System.Drawing.Brush GetBrushB(GemType type)
        {
            switch (type)
            {
                case GemType.Black:
                    return Brushes.DarkGray;
                case GemType.Cyan:
                    return Brushes.LightGreen;
                case GemType.Red:
                    return Brushes.LightPink;
                case GemType.SuperBlue:
                case GemType.SuperRed:
                    return Brushes.Violet;
                case GemType.SuperPlusBlue:
                case GemType.SuperPlusRed:
                    return Brushes.Orange;
                default:
                    return Brushes.Black;
            }

        }
        /// <summary>
        /// Seconds accumulated since the last normal-layout redraw; starting at 0.6, above the 0.5
        /// threshold, makes the first call draw at once.
        /// </summary>
        private double nextUpdate = 0.6;
        private Texture2D Frame1 = null;
        private Texture2D Frame2 = null;
        /// <summary>
        /// Incremented on each redraw; its parity picks which frame texture receives the pixels.
        /// </summary>
        private int frame_count = 0;
        /// <summary>
        /// The default of 2 selects the super layout, since only 1 selects the normal one.
        /// </summary>
        private int _FieldType = 2;
        [DataMember]
        public int FieldType
        {
            get { return _FieldType; }
            set { _FieldType = value; }
        }
        /// <summary>
        /// Sets the game time color in the normal layout: 0 is SpringGreen, 1 is Chocolate and
        /// anything else is Violet. The super layout ignores it.
        /// </summary>
        public int GameStatus=0;
        /// <summary>
        /// Draws the normal layout at most every half second. It adds the frame's elapsed time to
        /// nextUpdate and returns until the sum reaches 0.5, then resets it to 0 and redraws. With
        /// 0.2 s frames, for example, it skips two frames and draws on the third at 0.6 s. Blue
        /// items sit in the left 320 pixel columns, red items start at x=712, and the game time
        /// goes in between.
        /// </summary>
        private void UpdateFieldNormal(FrameUpdate update)
        {
            nextUpdate += update.ElapsedTime;
            if (nextUpdate < 0.5) return;
            nextUpdate = 0;


            // Text is drawn straight onto the resource bitmap without clearing it first. Each
            // redraw fetches a fresh copy of it and disposes it once its pixels are read.
            Bitmap bitmap = Resources.ScoreBoardPNG;
            if (bitmap == null) return;

            // One canvas is used for all drawing; each font is disposed before the next one is
            // created, so only one is alive at a time.
            System.Drawing.Graphics canvas = System.Drawing.Graphics.FromImage(bitmap);
            System.Drawing.Font textFont = new System.Drawing.Font(_fontFamily, _fontSize);


            // fmt centers text in its rectangle for names, scores, markers and time; fmt2 anchors
            // the load strings at the top-left corner of theirs.
            StringFormat fmt = new StringFormat();
            fmt.Alignment = StringAlignment.Center;
            fmt.LineAlignment = StringAlignment.Center;

            StringFormat fmt2 = new StringFormat();
            fmt2.Alignment = StringAlignment.Near;
            fmt2.LineAlignment = StringAlignment.Near;

            textFont.Dispose();
            textFont = new System.Drawing.Font(_fontFamily, _fontSize);
            canvas.DrawString(_BlueTeamName, textFont, System.Drawing.Brushes.Blue, new System.Drawing.Rectangle(0, 60, 320, 80), fmt);

            textFont.Dispose();
            textFont = new System.Drawing.Font(_fontFamily, _fontSize+20);
            canvas.DrawString(_BlueScore, textFont, System.Drawing.Brushes.Blue, new System.Drawing.Rectangle(0, 110, 320, 80), fmt);

            textFont.Dispose();
            textFont = new System.Drawing.Font(_fontFamily, _fontSize + 18);
            // Slots are 28 pixels apart from x=10. With two found gems and MaxGem 6, filled
            // markers go at x=10 and 38 and hollow ones at 66, 94, 122 and 150. A list longer than
            // MaxGem draws all its filled markers and no hollow ones.
            for (int i = 0; i < BlueA_FoundGems.Count; i++)
            {
                canvas.DrawString("●", textFont, GetBrush(BlueA_FoundGems[i]), new System.Drawing.Rectangle(10+ i * 28, 160 , 40, 80), fmt);
            }
            for (int i = BlueA_FoundGems.Count; i < MaxGem; i++)
            {
                canvas.DrawString("○", textFont, System.Drawing.Brushes.Gray, new System.Drawing.Rectangle(10 + i * 28, 160, 40, 80), fmt);
            }

            textFont.Dispose();
            textFont = new System.Drawing.Font(_fontFamily, _fontSize+4);
            canvas.DrawString(_BlueA_LoadString, textFont, System.Drawing.Brushes.Blue, new System.Drawing.Rectangle(150, 160, 170, 80), fmt2);

            textFont.Dispose();
            textFont = new System.Drawing.Font(_fontFamily, _fontSize);
            canvas.DrawString(_RedTeamName, textFont, System.Drawing.Brushes.Red, new System.Drawing.Rectangle(712, 60, 320, 80), fmt);

            textFont.Dispose();
            textFont = new System.Drawing.Font(_fontFamily, _fontSize + 20);
            canvas.DrawString(_RedScore, textFont, System.Drawing.Brushes.Red, new System.Drawing.Rectangle(712, 110, 320, 80), fmt);

            textFont.Dispose();
            textFont = new System.Drawing.Font(_fontFamily, _fontSize + 18);
            // The red row mirrors the blue one shifted right by 712 pixels, so slot i sits at
            // x=722+i*28.
            for (int i = 0; i < RedA_FoundGems.Count; i++)
            {
                canvas.DrawString("●", textFont, GetBrush(RedA_FoundGems[i]), new System.Drawing.Rectangle(722 + i * 28, 160, 40, 80), fmt);
            }
            for (int i = RedA_FoundGems.Count; i < MaxGem; i++)
            {
                canvas.DrawString("○", textFont, System.Drawing.Brushes.Gray, new System.Drawing.Rectangle(722 + i * 28, 160, 40, 80), fmt);
            }

            textFont.Dispose();
            textFont = new System.Drawing.Font(_fontFamily, _fontSize+4);
            canvas.DrawString(_RedA_LoadString, textFont, System.Drawing.Brushes.Red, new System.Drawing.Rectangle(862, 160, 170, 80), fmt2);

            textFont.Dispose();
            textFont = new System.Drawing.Font(_fontFamily, _fontSize+6);
            if (GameStatus == 0)
                canvas.DrawString(_GameTime, textFont, System.Drawing.Brushes.SpringGreen, new System.Drawing.Rectangle(305, 150, 420, 80), fmt);
            else if (GameStatus == 1)
                canvas.DrawString(_GameTime, textFont, System.Drawing.Brushes.Chocolate, new System.Drawing.Rectangle(305, 150, 420, 80), fmt);
            else
                canvas.DrawString(_GameTime, textFont, System.Drawing.Brushes.Violet, new System.Drawing.Rectangle(305, 150, 420, 80), fmt);

            // Fonts, formats and the canvas are released before the pixels are locked, so all
            // drawing has finished before they are read.
            textFont.Dispose();
            fmt.Dispose();
            fmt2.Dispose();
            canvas.Dispose();

            // One uint per bitmap pixel, sized from the bitmap itself rather than from
            // TextureWidth and TextureHeight.
            uint[] argbData = new uint[bitmap.Width * bitmap.Height];

            BitmapData bmd = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            unsafe
            {
                // Reads the locked pixels as one contiguous run of 32-bit values, which relies on
                // a 32-bit pixel format whose rows have no padding.
                uint* argbPointer = (uint*)bmd.Scan0.ToPointer();

                for (int i = 0; i < argbData.Length; i++)
                {
                    // Swaps the lowest byte with the third byte and keeps the second and top
                    // bytes, which exchanges the red and blue channel positions; for example,
                    // 0x11223344 becomes 0x11443322.
                    argbData[i] = ((argbPointer[i] & 0x000000ff) << 16) | (argbPointer[i] & 0x0000ff00) |
                                  ((argbPointer[i] & 0x00ff0000) >> 16) | (argbPointer[i] & 0xff000000);
                }

            }
            bitmap.UnlockBits(bmd);
            bitmap.Dispose();

            // An odd count fills Frame2 and an even count fills Frame1, so each new image goes
            // into the texture the previous redraw did not bind, and that texture is then bound to
            // the mesh.
            frame_count++;
            if (frame_count % 2 == 0)
            {
                Frame1.SetData(argbData);
                Meshes[0].Textures[0] = Frame1;
            }
            else
            {
                Frame2.SetData(argbData);
                Meshes[0].Textures[0] = Frame2;
            }
        }

        /// <summary>
        /// Draws the super layout on every call, with no elapsed-time check. It shows a single gem
        /// slot per team (max_gems is 1) instead of MaxGem, and always draws the game time in
        /// Violet. Rows sit higher than in the normal layout and fmt2 centers the load strings
        /// vertically, but the pixel conversion and texture alternation are the same.
        /// </summary>
        private void UpdateFieldSuper(FrameUpdate update)
        {
            int max_gems = 1;
            Bitmap bitmap = Resources.ScoreBoardPNG;
            if (bitmap == null) return;

            System.Drawing.Graphics canvas = System.Drawing.Graphics.FromImage(bitmap);
            System.Drawing.Font textFont = new System.Drawing.Font(_fontFamily, _fontSize);


            StringFormat fmt = new StringFormat();
            fmt.Alignment = StringAlignment.Center;
            fmt.LineAlignment = StringAlignment.Center;

            StringFormat fmt2 = new StringFormat();
            fmt2.Alignment = StringAlignment.Near;
            fmt2.LineAlignment = StringAlignment.Center;

            textFont.Dispose();
            textFont = new System.Drawing.Font(_fontFamily, _fontSize);
            canvas.DrawString(_BlueTeamName, textFont, System.Drawing.Brushes.Blue, new System.Drawing.Rectangle(0, 60, 320, 60), fmt);

            textFont.Dispose();
            textFont = new System.Drawing.Font(_fontFamily, _fontSize + 20);
            canvas.DrawString(_BlueScore, textFont, System.Drawing.Brushes.Blue, new System.Drawing.Rectangle(0, 106, 320, 60), fmt);

            textFont.Dispose();
            textFont = new System.Drawing.Font(_fontFamily, _fontSize + 18);
            for (int i = 0; i < BlueA_FoundGems.Count; i++)
            {
                canvas.DrawString("●", textFont, GetBrush(BlueA_FoundGems[i]), new System.Drawing.Rectangle(106 + i * 28, 136, 40, 80), fmt);
            }
            // With one slot, a hollow marker appears only while the list is empty; found gems are
            // all drawn as filled markers from x=106, 28 pixels apart.
            for (int i = _BlueA_FoundGems.Count; i < max_gems; i++)
            {
                canvas.DrawString("○", textFont, System.Drawing.Brushes.Gray, new System.Drawing.Rectangle(106 + i * 28, 136, 40, 80), fmt);
            }

            textFont.Dispose();
            textFont = new System.Drawing.Font(_fontFamily, _fontSize + 4);
            canvas.DrawString(_BlueA_LoadString, textFont, System.Drawing.Brushes.Blue, new System.Drawing.Rectangle(148, 136, 170, 80), fmt2);

            textFont.Dispose();
            textFont = new System.Drawing.Font(_fontFamily, _fontSize);
            canvas.DrawString(_RedTeamName, textFont, System.Drawing.Brushes.Red, new System.Drawing.Rectangle(712, 60, 320, 60), fmt);

            textFont.Dispose();
            textFont = new System.Drawing.Font(_fontFamily, _fontSize + 20);
            canvas.DrawString(_RedScore, textFont, System.Drawing.Brushes.Red, new System.Drawing.Rectangle(712, 106, 320, 60), fmt);

            textFont.Dispose();
            textFont = new System.Drawing.Font(_fontFamily, _fontSize + 18);
            for (int i = 0; i < RedA_FoundGems.Count; i++)
            {
                canvas.DrawString("●", textFont, GetBrush(RedA_FoundGems[i]), new System.Drawing.Rectangle(818 + i * 28, 136, 40,80), fmt);
            }
            for (int i = RedA_FoundGems.Count; i < max_gems; i++)
            {
                canvas.DrawString("○", textFont, System.Drawing.Brushes.Gray, new System.Drawing.Rectangle(818 + i * 28, 136, 40, 80), fmt);
            }

            textFont.Dispose();
            textFont = new System.Drawing.Font(_fontFamily, _fontSize + 4);
            canvas.DrawString(_RedA_LoadString, textFont, System.Drawing.Brushes.Red, new System.Drawing.Rectangle(860, 136, 170, 80), fmt2);

            textFont.Dispose();
            textFont = new System.Drawing.Font(_fontFamily, _fontSize + 6);
            canvas.DrawString(_GameTime, textFont, System.Drawing.Brushes.Violet, new System.Drawing.Rectangle(325, 150, 380, 80), fmt);

            textFont.Dispose();
            fmt.Dispose();
            fmt2.Dispose();
            canvas.Dispose();

            uint[] argbData = new uint[bitmap.Width * bitmap.Height];

            BitmapData bmd = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            unsafe
            {
                uint* argbPointer = (uint*)bmd.Scan0.ToPointer();

                uint argb;
                for (int i = 0; i < argbData.Length; i++)
                {
                    argb = argbPointer[i];
                    argbData[i] = ((argb & 0x000000ff) << 16) | (argb & 0x0000ff00) |
                                  ((argb & 0x00ff0000) >> 16) | (argb & 0xff000000);
                }

            }
            bitmap.UnlockBits(bmd);
            bitmap.Dispose();

            // Shares frame_count with the normal layout, so switching FieldType keeps the
            // alternation going.
            frame_count++;
            if (frame_count % 2 == 0)
            {
                Frame1.SetData(argbData);
                Meshes[0].Textures[0] = Frame1;
            }
            else
            {
                Frame2.SetData(argbData);
                Meshes[0].Textures[0] = Frame2;
            }
        }
        /// <summary>
        /// Releases the two frame textures this class created, then lets the base class dispose the
        /// rest.
        /// </summary>
        public override void Dispose()
        {
            if (Frame1 != null)
                Frame1.Dispose();
            if (Frame2 != null)
                Frame2.Dispose();
            base.Dispose();
        }
    }
}
