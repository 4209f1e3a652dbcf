/*
 * Lets the user snap the simulator camera to a fixed view by pressing H or Home, with the eye and
 * look-at points chosen from the FieldID and Category fields.
 */
using Microsoft.Robotics.PhysicalModel;
using Microsoft.Robotics.Simulation;
using Microsoft.Robotics.Simulation.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Dss.Core.Attributes;
using System.ComponentModel;
using Microsoft.Robotics.Simulation.Engine;
using Vector3 = Microsoft.Robotics.PhysicalModel.Vector3;

namespace CS.Rescue.Lib
{
    [DataContract]
    [Editor(typeof(GenericObjectEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public class ViewUpdateEntity : VisualEntity
    {

        public ViewUpdateEntity()
        {
        }

        /// <summary>
        /// Only 1 and 2 have presets; Category 1 picks one view and any other value picks the
        /// second.
        /// </summary>
        public int FieldID = 1;
        public int Category = 1;

        public void UpdateCameraView()
        {

            CameraView view = new CameraView();
            if (FieldID == 1)
            {
                if (Category == 1)
                {
                    view.EyePosition = new Vector3(0.12f, 1.98f, -1.13f);
                    view.LookAtPoint = new Vector3(0.12f, -0.7f, 0.38f);
                }
                else
                {
                    view.EyePosition = new Vector3(0.12f, 2.22f, -1.26f);
                    view.LookAtPoint = new Vector3(0.12f, -0.49f, 0.19f);
                }
            }
            // With a FieldID other than 1 or 2, neither the eye nor the look-at point is set
            // before the view is sent.
            if (FieldID == 2)
            {
                if (Category == 1)
                {
                    view.EyePosition = new Vector3(0.05f, 2.59f, 8.09f);
                    view.LookAtPoint = new Vector3(0.05f, 0.07f, 9.86f);
                }
                else
                {
                    view.EyePosition = new Vector3(0.11f, 2.83f, 7.92f);
                    view.LookAtPoint = new Vector3(0.11f, 0.27f, 9.64f);
                }

            }
            // Posts the view to the simulation engine's global port.
            SimulationEngine.GlobalInstancePort.Update(view);
        }

        /// <summary>
        /// Called whenever motion updates are available (alerts observers of the state of this entity for up to last 30 milliseconds).
        /// </summary>
        /// <param name="update"></param>
        public override void Update(FrameUpdate update)
        {
            // The keyboard is polled every frame, so holding the key resends the view on each
            // frame.
            KeyboardState keyboardState = Keyboard.GetState();
            if (keyboardState.IsKeyDown(Keys.H) || keyboardState.IsKeyDown(Keys.Home))
            {
                this.UpdateCameraView();
            }
            base.Update(update);
        }

    }
}
