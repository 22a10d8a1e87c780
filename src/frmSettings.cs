/*
 * Lets the user choose the game's screen resolution from a drop-down list. On load it reads Width
 * and Height from setup.ini in the executable's folder, defaulting to 1024 x 768. It lists every
 * size in Resolution.Resolutions as "W x H" and selects the stored one. Save splits the chosen
 * text at 'x', writes both trimmed halves back and closes the form.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;

namespace SelveFen
{
    /// <summary>
    /// The game's resolution, kept as Width and Height in the A3Settings section of setup.ini.
    /// </summary>
    [Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public class frmSettings : Form
    {
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            Label1 = new Label();
            cmbResolution = new ComboBox();
            btnSave = new Button();
            SuspendLayout();
            // 
            // Label1
            // 
            Label1.AutoSize = true;
            Label1.Location = new System.Drawing.Point(12, 15);
            Label1.Name = "Label1";
            Label1.Size = new System.Drawing.Size(60, 13);
            Label1.TabIndex = 0;
            Label1.Text = "Resolution:";
            // 
            // cmbResolution
            // 
            cmbResolution.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbResolution.Location = new System.Drawing.Point(88, 12);
            cmbResolution.Name = "cmbResolution";
            cmbResolution.Size = new System.Drawing.Size(121, 21);
            cmbResolution.TabIndex = 1;
            // 
            // btnSave
            // 
            btnSave.Location = new System.Drawing.Point(134, 45);
            btnSave.Name = "btnSave";
            btnSave.Size = new System.Drawing.Size(75, 23);
            btnSave.TabIndex = 2;
            btnSave.Text = "Save";
            // 
            // frmSettings
            // 
            AcceptButton = btnSave;
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(221, 80);
            Controls.Add(btnSave);
            Controls.Add(cmbResolution);
            Controls.Add(Label1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmSettings";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Settings";
            ResumeLayout(false);
            PerformLayout();
        }

        internal virtual Label Label1 { get; set; }

        internal virtual ComboBox cmbResolution { get; set; }

        private Button _btnSave;

        /// <summary>
        /// The setter moves the Click handler from the old button to the new one. Assigning btnSave
        /// in InitializeComponent is therefore what wires btnSave_Click, and replacing the button
        /// keeps exactly one subscription.
        /// </summary>
        internal virtual Button btnSave
        {
            get
            {
                return _btnSave;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                EventHandler Click = btnSave_Click;
                if (_btnSave != null)
                {
                    _btnSave.Click -= Click;
                }

                _btnSave = value;
                if (_btnSave != null)
                {
                    _btnSave.Click += Click;
                }
            }
        }

        public frmSettings()
        {
            // Hooking Load before InitializeComponent is fine because the handler only runs when
            // the form is first shown, after all controls exist.
            Load += new EventHandler(frmSettings_Load);
            InitializeComponent();
        }

        private string SetupIni
        {
            get
            {
                // The path is built from StartupPath, so the file is always the one beside the
                // executable, whatever the working directory is.
                return Application.StartupPath + @"\setup.ini";
            }
        }

        /// <summary>
        /// Lists the resolutions from Resolution and selects the one in setup.ini, adding it when
        /// the list lacks it.
        /// </summary>
        private void frmSettings_Load(object sender, EventArgs e)
        {
            var objIniFile = new IniFile(SetupIni);
            // Current uses the same format as the list items, for example "1024 x 768", so
            // Contains and SelectedItem match it by string equality.
            string Current = Conversions.ToString(objIniFile.GetInteger("A3Settings", "Width", 1024)) + " x " + Conversions.ToString(objIniFile.GetInteger("A3Settings", "Height", 768));
            foreach (var Size in Resolution.Resolutions)
            {
                cmbResolution.Items.Add(Conversions.ToString(Size.Width) + " x " + Conversions.ToString(Size.Height));
            }

            // A stored size that is not in Resolution.Resolutions, such as one edited by hand, is
            // appended so that it can still be selected.
            if (!cmbResolution.Items.Contains(Current))
            {
                cmbResolution.Items.Add(Current);
            }

            cmbResolution.SelectedItem = Current;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // For example, "800 x 600" splits into "800 " and " 600", which are trimmed to 800 and
            // 600. Both are written as text, without parsing.
            string[] Size = Conversions.ToString(cmbResolution.SelectedItem).Split('x');
            var objIniFile = new IniFile(SetupIni);
            objIniFile.WriteString("A3Settings", "Width", Size[0].Trim());
            objIniFile.WriteString("A3Settings", "Height", Size[1].Trim());
            Close();
        }
    }
}
