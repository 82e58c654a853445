/*
 * A modal dialog that asks for a pipe network, an elevation and a chord length, starting from the
 * values the caller passes in. The caller reads NetworkName, elevType and chordLength back after
 * the dialog closes. NetworkName stays null on Cancel or Escape, and all three are set only when
 * OK's check of the chord length passes. OK has no DialogResult of its own, so a failed check
 * leaves the dialog open with its message in lblError.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace VellaVo.SMPipe2Pline
{
    public class frmPipeNetworkOptions : Form
    {
        public string NetworkName = null;   // null unless closed with OK
        public string elevType;
        public double chordLength;

        internal ComboBox cboNetwork = new ComboBox();
        internal ComboBox cboElevation = new ComboBox();
        internal TextBox txtChordLength = new TextBox();
        internal Label lblError = new Label();
        internal Button btnOK = new Button();
        internal Button btnCancel = new Button();

        public frmPipeNetworkOptions(double chordLength, string elevType, List<string> networkNames)
        {
            this.chordLength = chordLength;
            this.elevType = elevType;

            Text = "Pipe Network to 3D Polylines";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(300, 165);

            cboNetwork.DropDownStyle = ComboBoxStyle.DropDownList;
            cboNetwork.Items.AddRange(networkNames.ToArray());
            // networkNames must hold at least one name, because setting index 0 on an empty list
            // throws.
            cboNetwork.SelectedIndex = 0;
            cboElevation.DropDownStyle = ComboBoxStyle.DropDownList;
            cboElevation.Items.AddRange(new object[] { "Top", "Crown", "Center", "Invert", "Bottom" });
            // An elevType that is not one of the five items leaves no item selected.
            cboElevation.SelectedItem = elevType;
            txtChordLength.Text = chordLength.ToString("F2");
            // The range is 0.01 to 1000 with two decimals. Enter checks the value and rewrites it
            // to that precision, with any message shown in lblError.
            txtChordLength.KeyPress += (sender, e) => SDTools.textboxIsNumber(sender, e, btnOK, lblError, 0.01, 1000, 2);
            txtChordLength.TextChanged += (sender, e) => SDTools.textBoxNumber(txtChordLength);
            // The rows sit 30 pixels apart, and each control spans x 120 to 288: the same right
            // edge as the error label (12 + 276) and Cancel (213 + 75).
            AddRow("Pipe network:", cboNetwork, 12);
            AddRow("Elevation:", cboElevation, 42);
            AddRow("Chord length:", txtChordLength, 72);

            lblError.ForeColor = Color.Red;
            lblError.SetBounds(12, 100, 276, 20);
            btnOK.Text = "OK";
            btnOK.SetBounds(132, 128, 75, 25);
            btnOK.Click += btnOK_Click;
            btnCancel.Text = "Cancel";
            btnCancel.SetBounds(213, 128, 75, 25);
            btnCancel.DialogResult = DialogResult.Cancel;
            // Escape or Cancel closes the dialog with Cancel and leaves the three public fields as
            // they were.
            CancelButton = btnCancel;
            Controls.AddRange(new Control[] { lblError, btnOK, btnCancel });
        }

        private void AddRow(string caption, Control control, int top)
        {
            Label label = new Label();
            label.Text = caption;
            label.SetBounds(12, top + 3, 100, 20);
            control.SetBounds(120, top, 168, 21);
            Controls.Add(label);
            Controls.Add(control);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // A true result means the text failed the 0.01 to 1000 check, for example an empty
            // box. DialogResult stays None, so the dialog stays open.
            if (SDTools.textBoxFloat(txtChordLength, lblError, 0.01, 1000)) return;   // the error label holds the message
            NetworkName = cboNetwork.Text;
            elevType = cboElevation.Text;
            chordLength = Convert.ToDouble(txtChordLength.Text);
            // Setting DialogResult closes the modal dialog and returns OK to the caller.
            DialogResult = DialogResult.OK;
        }
    }
}
