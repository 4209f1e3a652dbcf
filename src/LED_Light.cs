/*
 * Renders a blinking or team-colored indicator light by swapping the first texture of its first
 * mesh on every frame. Initialize builds four solid 16x16 textures when a graphics device is
 * present, and Update calls MyUpdate before the base update. While team is negative, the light
 * cycles on a six-update period whose colors depend on color. Team 0 and team 1 select fixed
 * textures instead.
 */
using System.ComponentModel;
using Microsoft.Dss.Core;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Robotics.PhysicalModel;
using Microsoft.Robotics.Simulation;
using Microsoft.Robotics.Simulation.Engine;
using Microsoft.Robotics.Simulation.Physics;
using Microsoft.Xna.Framework.Graphics;

namespace CS.Rescue.Lib
{
    [DataContract]
    [Editor(typeof(GenericObjectEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [Browsable(false)]
    public class LED_Light : SingleShapeEntity
    {
        private Texture2D red_texture;
        private Texture2D blue_texture;
        private Texture2D white_texture;
        private Texture2D gray_texture;
        /// <summary>
        /// Pattern selector that matters only while team is negative: 0 stays gray, 1 alternates
        /// white and red, 2 stays red, and other values leave the texture unchanged.
        /// </summary>
        private int _color = 0;

        [DataMember]
        public int color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value; 
                if( value == 0 )
                {
                    _color = 0; 
                }
            }
        }

        /// <summary>
        /// Negative, the default, means no team and enables blinking; 0 and 1 pick fixed textures,
        /// and any other value leaves the current texture in place.
        /// </summary>
        private int _team = -1;

        [DataMember]
        public int team
        {
            get
            {
                return _team;
            }
            set
            {
                _team = value; 
            }
        }

        /// <summary>
        /// Counts MyUpdate calls while blinking; it is not reset when team or color change.
        /// </summary>
        private int time_i = 0;

        public LED_Light()
        {
        }

        public LED_Light(Shape shape, Vector3 position)
            : base(shape, position)
        {
            _team = -1;

            shape.State.DiffuseColor = new Vector4(0.6f, 0.6f, 0.6f, 1);
        }

        private void InitTexture(GraphicsDevice device)
        {
            red_texture = new Texture2D(device, 16, 16, false, SurfaceFormat.Color);
            // Each texture is 16x16 = 256 pixels, so each array holds one packed value per pixel,
            // all identical.
            uint[] colors = new uint[256];
            for (int i = 0; i < 256; i++)
                colors[i] = 0xFF0000FF;
            red_texture.SetData<uint>(colors);

            blue_texture = new Texture2D(device, 16, 16, false, SurfaceFormat.Color);
            colors = new uint[256];
            for (int i = 0; i < 256; i++)
                colors[i] = 0xFFFF0000;
            blue_texture.SetData<uint>(colors);

            white_texture = new Texture2D(device, 16, 16, false, SurfaceFormat.Color);
            colors = new uint[256];
            for (int i = 0; i < 256; i++)
                colors[i] = 0xFFFFFFFF;
            white_texture.SetData<uint>(colors);

            gray_texture = new Texture2D(device, 16, 16, false, SurfaceFormat.Color);
            colors = new uint[256];
            for (int i = 0; i < 256; i++)
                colors[i] = 0xFF888888;
            gray_texture.SetData<uint>(colors);
        }

        public void MyUpdate()
        {
            if (_team < 0)
            {
                time_i++;
                // time_i is incremented first, so the first call sees 1: calls 1-2 use this
                // branch, 3-5 the other, 6-8 this one again, giving three updates per phase after
                // the start.
                if (time_i % 6 < 3)
                {
                    if (_color == 0)
                        base.Meshes[0].Textures[0] = gray_texture;
                    else if (_color == 1)
                        base.Meshes[0].Textures[0] = white_texture;
                    else if (_color == 2)
                        base.Meshes[0].Textures[0] = red_texture;
                }
                else
                {
                    if (_color == 0)
                        base.Meshes[0].Textures[0] = gray_texture;
                    else if (_color == 1)
                        base.Meshes[0].Textures[0] = red_texture;
                    else if (_color == 2)
                        base.Meshes[0].Textures[0] = red_texture;
                }
            }
            else
                if (_team == 0)
                {
                    base.Meshes[0].Textures[0] = blue_texture;
                }
                else
                    if (_team == 1)
                    {
                        base.Meshes[0].Textures[0] = red_texture;
                    }
        }

        public override void Initialize(GraphicsDevice device, PhysicsEngine physicsEngine)
        {
            // Without a device no textures are built, and the four texture fields stay null.
            if (device != null)
                InitTexture(device);

            base.Initialize(device, physicsEngine);
        }

        public override void Update(FrameUpdate update)
        {
            // The texture is chosen before base.Update, so this frame's base update already sees
            // the new choice.
            MyUpdate();
            base.Update(update);
        }
    }
}
