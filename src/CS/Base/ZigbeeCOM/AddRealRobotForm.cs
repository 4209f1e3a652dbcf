using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using CS.Rescue.Lib.Properties;

namespace CS.Base.ZigbeeCOM
{
    /// <summary>
    /// Asks for the serial port and the robot ID of a real robot that could not be connected. The
    /// port list holds the names SerialPort.GetPortNames gives, and any other name can be typed.
    /// ShowDialog returns DialogResult.OK only when OK is pressed; then PortPara and RobotID hold
    /// the choice.
    /// </summary>
    public class AddRealRobotForm : Form
    {
        private ComboBox portBox;
        private TextBox idBox;

        private ComPara _PortPara;
        /// <summary>
        /// The chosen port, with the other settings at ComPara's defaults; null until OK is pressed.
        /// </summary>
        public ComPara PortPara
        {
            get { return _PortPara; }
        }

        private string _RobotID;
        /// <summary>
        /// The robot ID, the one given to the constructor until OK is pressed.
        /// </summary>
        public string RobotID
        {
            get { return _RobotID; }
        }

        public AddRealRobotForm(string nickname, string id)
        {
            _RobotID = id;

            Text = "Connect real robot " + nickname;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(300, 140);

            Label portLabel = new Label();
            portLabel.Text = "Port";
            portLabel.Location = new Point(15, 18);
            portLabel.Size = new Size(80, 20);

            portBox = new ComboBox();
            portBox.DropDownStyle = ComboBoxStyle.DropDown;
            portBox.Items.AddRange(SerialPort.GetPortNames());
            if (portBox.Items.Count > 0)
                portBox.SelectedIndex = 0;
            portBox.Location = new Point(100, 15);
            portBox.Size = new Size(185, 22);

            Label idLabel = new Label();
            idLabel.Text = "Robot ID";
            idLabel.Location = new Point(15, 53);
            idLabel.Size = new Size(80, 20);

            // Frames carry two characters of the ID.
            idBox = new TextBox();
            idBox.MaxLength = 2;
            idBox.Text = id;
            idBox.Location = new Point(100, 50);
            idBox.Size = new Size(185, 22);

            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.Image = Resources.OK;
            okButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            okButton.Location = new Point(70, 90);
            okButton.Size = new Size(100, 40);
            okButton.Click += new EventHandler(OnOK);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.Image = Resources.cancel;
            cancelButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(185, 90);
            cancelButton.Size = new Size(100, 40);

            Controls.Add(portLabel);
            Controls.Add(portBox);
            Controls.Add(idLabel);
            Controls.Add(idBox);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        private void OnOK(object sender, EventArgs e)
        {
            _PortPara = new ComPara();
            _PortPara.PortName = portBox.Text.Trim();
            _RobotID = idBox.Text;
            DialogResult = DialogResult.OK;
        }
    }
}
