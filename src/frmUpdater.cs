/*
 * Brings a game client up to an update server's revision, then launches it. Load reads the
 * installed revision from Data\vn.ini and opens a news page, whose first completed load fetches
 * the update list that Check_New_Version and Start_Update turn into the Files queue. Each entry is
 * hashed by Get_Files on a worker thread and, if it differs, downloaded to a temp staging folder.
 * It is then hash-checked and extracted on another worker, and ProcessNextDownload moves to the
 * next entry on the UI thread. Cancel_IsDisabled, Updater_Step and IsFullCheckMode are shared by
 * these paths and decide whether each step goes on.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SelveFen.My.Resources;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Newtonsoft.Json.Linq;
using static Microsoft.VisualBasic.Interaction;

namespace SelveFen
{
    /// <summary>
    /// The designer-built form. Each control sits in a private field behind an internal property.
    /// For clickable controls, the property's setter moves the event handlers onto the new
    /// instance, so the assignments in InitializeComponent are what wire the events.
    /// </summary>
    [Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public class frmUpdater : Form
    {
        // Form overrides dispose to clean up the component list.
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            // The finally makes base.Dispose run even when disposing the component container
            // throws.
            try
            {
                // Only the Dispose(true) path touches managed components. The container owns
                // tmrDownloadSpeed, so disposing it also stops the timer.
                if (disposing && components is object)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        // Required by the Windows Form Designer
        private System.ComponentModel.IContainer components;

        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(frmUpdater));
            Pict_Close_Down = new PictureBox();
            Pict_Close_Normal = new PictureBox();
            Pict_Close_Click = new PictureBox();
            Pict_Close = new PictureBox();
            Pict_Start = new PictureBox();
            Pict_Start_Original = new PictureBox();
            Pict_Start_Down = new PictureBox();
            Pict_Start_Click = new PictureBox();
            Pict_Start_Disabled = new PictureBox();
            Label1 = new Label();
            Label2 = new Label();
            lblStatus = new Label();
            tmrDownloadSpeed = new Timer(components);
            Pict_Cancel = new PictureBox();
            Pict_Cancel_Original = new PictureBox();
            Pict_Cancel_Down = new PictureBox();
            Pict_Cancel_Click = new PictureBox();
            Pict_Cancel_Disable = new PictureBox();
            Pict_FullCheck = new PictureBox();
            Pict_FullCheck_Original = new PictureBox();
            Pict_FullCheck_Down = new PictureBox();
            Pict_FullCheck_Click = new PictureBox();
            Pict_FullCheck_Disabled = new PictureBox();
            Pict_Settings = new PictureBox();
            Pict_Settings_Original = new PictureBox();
            Pict_Settings_Down = new PictureBox();
            Pict_Settings_Click = new PictureBox();
            lblStatusDownload = new Label();
            lblStatusSize = new Label();
            lblBrowserStatus = new Label();
            lblVersion = new Label();
            lblLauncherName = new Label();
            Progress_Total = new ProgressBar();
            Progress_File = new ProgressBar();
            (Pict_Close_Down as ISupportInitialize).BeginInit();
            (Pict_Close_Normal as ISupportInitialize).BeginInit();
            (Pict_Close_Click as ISupportInitialize).BeginInit();
            (Pict_Close as ISupportInitialize).BeginInit();
            (Pict_Start as ISupportInitialize).BeginInit();
            (Pict_Start_Original as ISupportInitialize).BeginInit();
            (Pict_Start_Down as ISupportInitialize).BeginInit();
            (Pict_Start_Click as ISupportInitialize).BeginInit();
            (Pict_Start_Disabled as ISupportInitialize).BeginInit();
            (Pict_Cancel as ISupportInitialize).BeginInit();
            (Pict_Cancel_Original as ISupportInitialize).BeginInit();
            (Pict_Cancel_Down as ISupportInitialize).BeginInit();
            (Pict_Cancel_Click as ISupportInitialize).BeginInit();
            (Pict_Cancel_Disable as ISupportInitialize).BeginInit();
            (Pict_FullCheck as ISupportInitialize).BeginInit();
            (Pict_FullCheck_Original as ISupportInitialize).BeginInit();
            (Pict_FullCheck_Down as ISupportInitialize).BeginInit();
            (Pict_FullCheck_Click as ISupportInitialize).BeginInit();
            (Pict_FullCheck_Disabled as ISupportInitialize).BeginInit();
            (Pict_Settings as ISupportInitialize).BeginInit();
            (Pict_Settings_Original as ISupportInitialize).BeginInit();
            (Pict_Settings_Down as ISupportInitialize).BeginInit();
            (Pict_Settings_Click as ISupportInitialize).BeginInit();
            SuspendLayout();
            // 
            // Pict_Close_Down
            // 
            Pict_Close_Down.Image = (Image)resources.GetObject("Pict_Close_Down.Image");
            Pict_Close_Down.Location = new System.Drawing.Point(871, 94);
            Pict_Close_Down.Name = "Pict_Close_Down";
            Pict_Close_Down.Size = new System.Drawing.Size(17, 19);
            Pict_Close_Down.TabIndex = 1;
            Pict_Close_Down.TabStop = false;
            Pict_Close_Down.Visible = false;
            // 
            // Pict_Close_Normal
            // 
            Pict_Close_Normal.Image = (Image)resources.GetObject("Pict_Close_Normal.Image");
            Pict_Close_Normal.Location = new System.Drawing.Point(875, 76);
            Pict_Close_Normal.Name = "Pict_Close_Normal";
            Pict_Close_Normal.Size = new System.Drawing.Size(17, 19);
            Pict_Close_Normal.TabIndex = 2;
            Pict_Close_Normal.TabStop = false;
            Pict_Close_Normal.Visible = false;
            // 
            // Pict_Close_Click
            // 
            Pict_Close_Click.Image = (Image)resources.GetObject("Pict_Close_Click.Image");
            Pict_Close_Click.Location = new System.Drawing.Point(850, 55);
            Pict_Close_Click.Name = "Pict_Close_Click";
            Pict_Close_Click.Size = new System.Drawing.Size(17, 19);
            Pict_Close_Click.TabIndex = 3;
            Pict_Close_Click.TabStop = false;
            Pict_Close_Click.Visible = false;
            // 
            // Pict_Close
            // 
            Pict_Close.Location = new System.Drawing.Point(768, 15);
            Pict_Close.Name = "Pict_Close";
            Pict_Close.Size = new System.Drawing.Size(17, 19);
            Pict_Close.TabIndex = 4;
            Pict_Close.TabStop = false;
            // 
            // Pict_Start
            // 
            Pict_Start.Location = new System.Drawing.Point(687, 486);
            Pict_Start.Name = "Pict_Start";
            Pict_Start.Size = new System.Drawing.Size(96, 99);
            Pict_Start.TabIndex = 5;
            Pict_Start.TabStop = false;
            // 
            // Pict_Start_Original
            // 
            Pict_Start_Original.Image = (Image)resources.GetObject("Pict_Start_Original.Image");
            Pict_Start_Original.Location = new System.Drawing.Point(829, 129);
            Pict_Start_Original.Name = "Pict_Start_Original";
            Pict_Start_Original.Size = new System.Drawing.Size(103, 103);
            Pict_Start_Original.TabIndex = 6;
            Pict_Start_Original.TabStop = false;
            Pict_Start_Original.Visible = false;
            // 
            // Pict_Start_Down
            // 
            Pict_Start_Down.Image = (Image)resources.GetObject("Pict_Start_Down.Image");
            Pict_Start_Down.Location = new System.Drawing.Point(827, 253);
            Pict_Start_Down.Name = "Pict_Start_Down";
            Pict_Start_Down.Size = new System.Drawing.Size(103, 103);
            Pict_Start_Down.TabIndex = 7;
            Pict_Start_Down.TabStop = false;
            Pict_Start_Down.Visible = false;
            // 
            // Pict_Start_Click
            // 
            Pict_Start_Click.Image = (Image)resources.GetObject("Pict_Start_Click.Image");
            Pict_Start_Click.InitialImage = null;
            Pict_Start_Click.Location = new System.Drawing.Point(828, 357);
            Pict_Start_Click.Name = "Pict_Start_Click";
            Pict_Start_Click.Size = new System.Drawing.Size(103, 103);
            Pict_Start_Click.TabIndex = 8;
            Pict_Start_Click.TabStop = false;
            Pict_Start_Click.Visible = false;
            // 
            // Pict_Start_Disabled
            // 
            Pict_Start_Disabled.Image = (Image)resources.GetObject("Pict_Start_Disabled.Image");
            Pict_Start_Disabled.InitialImage = null;
            Pict_Start_Disabled.Location = new System.Drawing.Point(811, 469);
            Pict_Start_Disabled.Name = "Pict_Start_Disabled";
            Pict_Start_Disabled.Size = new System.Drawing.Size(96, 99);
            Pict_Start_Disabled.TabIndex = 9;
            Pict_Start_Disabled.TabStop = false;
            Pict_Start_Disabled.Visible = false;
            // 
            // Label1
            // 
            Label1.AutoSize = true;
            Label1.BackColor = System.Drawing.Color.Transparent;
            Label1.Font = new System.Drawing.Font("Verdana", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            Label1.ForeColor = System.Drawing.Color.White;
            Label1.Location = new System.Drawing.Point(36, 526);
            Label1.Name = "Label1";
            Label1.Size = new System.Drawing.Size(85, 13);
            Label1.TabIndex = 13;
            Label1.Text = "File Progress:";
            // 
            // Label2
            // 
            Label2.AutoSize = true;
            Label2.BackColor = System.Drawing.Color.Transparent;
            Label2.Font = new System.Drawing.Font("Verdana", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            Label2.ForeColor = System.Drawing.Color.White;
            Label2.Location = new System.Drawing.Point(27, 541);
            Label2.Name = "Label2";
            Label2.Size = new System.Drawing.Size(94, 13);
            Label2.TabIndex = 14;
            Label2.Text = "Total Progress:";
            // 
            // lblStatus
            // 
            lblStatus.BackColor = System.Drawing.Color.Transparent;
            lblStatus.Font = new System.Drawing.Font("Verdana", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            lblStatus.ForeColor = System.Drawing.Color.White;
            lblStatus.Location = new System.Drawing.Point(240, 509);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new System.Drawing.Size(234, 13);
            lblStatus.TabIndex = 15;
            lblStatus.Text = "Connecting to GarleNix Update Server";
            lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tmrDownloadSpeed
            // 
            tmrDownloadSpeed.Enabled = true;
            tmrDownloadSpeed.Interval = 1000;
            // 
            // Pict_Cancel
            // 
            Pict_Cancel.Location = new System.Drawing.Point(575, 536);
            Pict_Cancel.Name = "Pict_Cancel";
            Pict_Cancel.Size = new System.Drawing.Size(99, 25);
            Pict_Cancel.TabIndex = 19;
            Pict_Cancel.TabStop = false;
            // 
            // Pict_Cancel_Original
            // 
            Pict_Cancel_Original.Image = (Image)resources.GetObject("Pict_Cancel_Original.Image");
            Pict_Cancel_Original.Location = new System.Drawing.Point(855, 517);
            Pict_Cancel_Original.Name = "Pict_Cancel_Original";
            Pict_Cancel_Original.Size = new System.Drawing.Size(99, 25);
            Pict_Cancel_Original.TabIndex = 20;
            Pict_Cancel_Original.TabStop = false;
            Pict_Cancel_Original.Visible = false;
            // 
            // Pict_Cancel_Down
            // 
            Pict_Cancel_Down.Image = (Image)resources.GetObject("Pict_Cancel_Down.Image");
            Pict_Cancel_Down.Location = new System.Drawing.Point(862, 475);
            Pict_Cancel_Down.Name = "Pict_Cancel_Down";
            Pict_Cancel_Down.Size = new System.Drawing.Size(99, 25);
            Pict_Cancel_Down.TabIndex = 21;
            Pict_Cancel_Down.TabStop = false;
            Pict_Cancel_Down.Visible = false;
            // 
            // Pict_Cancel_Click
            // 
            Pict_Cancel_Click.Image = (Image)resources.GetObject("Pict_Cancel_Click.Image");
            Pict_Cancel_Click.Location = new System.Drawing.Point(858, 440);
            Pict_Cancel_Click.Name = "Pict_Cancel_Click";
            Pict_Cancel_Click.Size = new System.Drawing.Size(99, 25);
            Pict_Cancel_Click.TabIndex = 22;
            Pict_Cancel_Click.TabStop = false;
            Pict_Cancel_Click.Visible = false;
            // 
            // Pict_Cancel_Disable
            // 
            Pict_Cancel_Disable.Image = (Image)resources.GetObject("Pict_Cancel_Disable.Image");
            Pict_Cancel_Disable.Location = new System.Drawing.Point(862, 412);
            Pict_Cancel_Disable.Name = "Pict_Cancel_Disable";
            Pict_Cancel_Disable.Size = new System.Drawing.Size(99, 25);
            Pict_Cancel_Disable.TabIndex = 23;
            Pict_Cancel_Disable.TabStop = false;
            Pict_Cancel_Disable.Visible = false;
            // 
            // Pict_FullCheck
            // 
            Pict_FullCheck.Location = new System.Drawing.Point(575, 508);
            Pict_FullCheck.Name = "Pict_FullCheck";
            Pict_FullCheck.Size = new System.Drawing.Size(99, 25);
            Pict_FullCheck.TabIndex = 24;
            Pict_FullCheck.TabStop = false;
            // 
            // Pict_FullCheck_Original
            // 
            Pict_FullCheck_Original.Image = (Image)resources.GetObject("Pict_FullCheck_Original.Image");
            Pict_FullCheck_Original.Location = new System.Drawing.Point(853, 381);
            Pict_FullCheck_Original.Name = "Pict_FullCheck_Original";
            Pict_FullCheck_Original.Size = new System.Drawing.Size(99, 25);
            Pict_FullCheck_Original.TabIndex = 25;
            Pict_FullCheck_Original.TabStop = false;
            Pict_FullCheck_Original.Visible = false;
            // 
            // Pict_FullCheck_Down
            // 
            Pict_FullCheck_Down.Image = (Image)resources.GetObject("Pict_FullCheck_Down.Image");
            Pict_FullCheck_Down.InitialImage = null;
            Pict_FullCheck_Down.Location = new System.Drawing.Point(857, 335);
            Pict_FullCheck_Down.Name = "Pict_FullCheck_Down";
            Pict_FullCheck_Down.Size = new System.Drawing.Size(99, 25);
            Pict_FullCheck_Down.TabIndex = 26;
            Pict_FullCheck_Down.TabStop = false;
            Pict_FullCheck_Down.Visible = false;
            // 
            // Pict_FullCheck_Click
            // 
            Pict_FullCheck_Click.Image = (Image)resources.GetObject("Pict_FullCheck_Click.Image");
            Pict_FullCheck_Click.Location = new System.Drawing.Point(853, 294);
            Pict_FullCheck_Click.Name = "Pict_FullCheck_Click";
            Pict_FullCheck_Click.Size = new System.Drawing.Size(99, 25);
            Pict_FullCheck_Click.TabIndex = 27;
            Pict_FullCheck_Click.TabStop = false;
            Pict_FullCheck_Click.Visible = false;
            // 
            // Pict_FullCheck_Disabled
            // 
            Pict_FullCheck_Disabled.Image = (Image)resources.GetObject("Pict_FullCheck_Disabled.Image");
            Pict_FullCheck_Disabled.Location = new System.Drawing.Point(805, 268);
            Pict_FullCheck_Disabled.Name = "Pict_FullCheck_Disabled";
            Pict_FullCheck_Disabled.Size = new System.Drawing.Size(99, 25);
            Pict_FullCheck_Disabled.TabIndex = 30;
            Pict_FullCheck_Disabled.TabStop = false;
            Pict_FullCheck_Disabled.Visible = false;
            // 
            // Pict_Settings
            // 
            Pict_Settings.Location = new System.Drawing.Point(713, 19);
            Pict_Settings.Name = "Pict_Settings";
            Pict_Settings.Size = new System.Drawing.Size(52, 15);
            Pict_Settings.TabIndex = 31;
            Pict_Settings.TabStop = false;
            // 
            // Pict_Settings_Original
            // 
            Pict_Settings_Original.Image = (Image)resources.GetObject("Pict_Settings_Original.Image");
            Pict_Settings_Original.Location = new System.Drawing.Point(840, 93);
            Pict_Settings_Original.Name = "Pict_Settings_Original";
            Pict_Settings_Original.Size = new System.Drawing.Size(52, 15);
            Pict_Settings_Original.TabIndex = 32;
            Pict_Settings_Original.TabStop = false;
            // 
            // Pict_Settings_Down
            // 
            Pict_Settings_Down.Image = (Image)resources.GetObject("Pict_Settings_Down.Image");
            Pict_Settings_Down.Location = new System.Drawing.Point(837, 181);
            Pict_Settings_Down.Name = "Pict_Settings_Down";
            Pict_Settings_Down.Size = new System.Drawing.Size(52, 15);
            Pict_Settings_Down.TabIndex = 33;
            Pict_Settings_Down.TabStop = false;
            // 
            // Pict_Settings_Click
            // 
            Pict_Settings_Click.Image = (Image)resources.GetObject("Pict_Settings_Click.Image");
            Pict_Settings_Click.Location = new System.Drawing.Point(829, 239);
            Pict_Settings_Click.Name = "Pict_Settings_Click";
            Pict_Settings_Click.Size = new System.Drawing.Size(52, 15);
            Pict_Settings_Click.TabIndex = 34;
            Pict_Settings_Click.TabStop = false;
            // 
            // lblStatusDownload
            // 
            lblStatusDownload.BackColor = System.Drawing.Color.Transparent;
            lblStatusDownload.Font = new System.Drawing.Font("Verdana", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            lblStatusDownload.ForeColor = System.Drawing.Color.White;
            lblStatusDownload.Location = new System.Drawing.Point(36, 508);
            lblStatusDownload.Name = "lblStatusDownload";
            lblStatusDownload.Size = new System.Drawing.Size(266, 13);
            lblStatusDownload.TabIndex = 35;
            lblStatusDownload.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblStatusSize
            // 
            lblStatusSize.BackColor = System.Drawing.Color.Transparent;
            lblStatusSize.Font = new System.Drawing.Font("Verdana", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            lblStatusSize.ForeColor = System.Drawing.Color.White;
            lblStatusSize.Location = new System.Drawing.Point(264, 508);
            lblStatusSize.Name = "lblStatusSize";
            lblStatusSize.Size = new System.Drawing.Size(291, 14);
            lblStatusSize.TabIndex = 36;
            lblStatusSize.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblBrowserStatus
            // 
            lblBrowserStatus.BackColor = System.Drawing.Color.Transparent;
            lblBrowserStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            lblBrowserStatus.ForeColor = System.Drawing.Color.White;
            lblBrowserStatus.Location = new System.Drawing.Point(12, 254);
            lblBrowserStatus.Name = "lblBrowserStatus";
            lblBrowserStatus.Size = new System.Drawing.Size(773, 26);
            lblBrowserStatus.TabIndex = 39;
            lblBrowserStatus.Text = "Loading News and Events..";
            lblBrowserStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblVersion
            // 
            lblVersion.BackColor = System.Drawing.Color.Transparent;
            lblVersion.Font = new System.Drawing.Font("Verdana", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            lblVersion.ForeColor = System.Drawing.Color.White;
            lblVersion.Location = new System.Drawing.Point(597, 580);
            lblVersion.Name = "lblVersion";
            lblVersion.Size = new System.Drawing.Size(193, 12);
            lblVersion.TabIndex = 40;
            lblVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblLauncherName
            // 
            lblLauncherName.BackColor = System.Drawing.Color.Transparent;
            lblLauncherName.Font = new System.Drawing.Font("Verdana", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, Conversions.ToByte(0));
            lblLauncherName.ForeColor = System.Drawing.Color.White;
            lblLauncherName.Location = new System.Drawing.Point(11, 579);
            lblLauncherName.Name = "lblLauncherName";
            lblLauncherName.Size = new System.Drawing.Size(193, 12);
            lblLauncherName.TabIndex = 41;
            lblLauncherName.Text = "SelveFen";
            lblLauncherName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Progress_Total
            // 
            Progress_Total.BackColor = System.Drawing.Color.White;
            Progress_Total.Location = new System.Drawing.Point(128, 547);
            Progress_Total.Maximum = 100;
            Progress_Total.Minimum = 0;
            Progress_Total.Name = "Progress_Total";
            Progress_Total.ProgressBarColor = System.Drawing.Color.Brown;
            Progress_Total.Size = new System.Drawing.Size(427, 6);
            Progress_Total.TabIndex = 38;
            Progress_Total.Value = 0;
            // 
            // Progress_File
            // 
            Progress_File.BackColor = System.Drawing.Color.White;
            Progress_File.Location = new System.Drawing.Point(128, 531);
            Progress_File.Maximum = 100;
            Progress_File.Minimum = 0;
            Progress_File.Name = "Progress_File";
            Progress_File.ProgressBarColor = System.Drawing.Color.RoyalBlue;
            Progress_File.Size = new System.Drawing.Size(427, 6);
            Progress_File.TabIndex = 37;
            Progress_File.Value = 0;
            // 
            // frmUpdater
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.Color.DimGray;
            BackgroundImage = (Image)resources.GetObject("$this.BackgroundImage");
            BackgroundImageLayout = ImageLayout.None;
            ClientSize = new System.Drawing.Size(802, 603);
            Controls.Add(lblLauncherName);
            Controls.Add(lblVersion);
            Controls.Add(lblBrowserStatus);
            Controls.Add(lblStatus);
            Controls.Add(Progress_Total);
            Controls.Add(Progress_File);
            Controls.Add(lblStatusSize);
            Controls.Add(lblStatusDownload);
            Controls.Add(Pict_Settings_Click);
            Controls.Add(Pict_Settings_Down);
            Controls.Add(Pict_Settings_Original);
            Controls.Add(Pict_Settings);
            Controls.Add(Pict_FullCheck_Disabled);
            Controls.Add(Pict_FullCheck_Click);
            Controls.Add(Pict_FullCheck_Down);
            Controls.Add(Pict_FullCheck_Original);
            Controls.Add(Pict_FullCheck);
            Controls.Add(Pict_Cancel_Disable);
            Controls.Add(Pict_Cancel_Click);
            Controls.Add(Pict_Cancel_Down);
            Controls.Add(Pict_Cancel_Original);
            Controls.Add(Pict_Cancel);
            Controls.Add(Label2);
            Controls.Add(Label1);
            Controls.Add(Pict_Start_Disabled);
            Controls.Add(Pict_Start_Click);
            Controls.Add(Pict_Start_Down);
            Controls.Add(Pict_Start_Original);
            Controls.Add(Pict_Start);
            Controls.Add(Pict_Close);
            Controls.Add(Pict_Close_Click);
            Controls.Add(Pict_Close_Normal);
            Controls.Add(Pict_Close_Down);
            DoubleBuffered = true;
            FormBorderStyle = FormBorderStyle.None;
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "frmUpdater";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "SelveFen";
            TransparencyKey = System.Drawing.Color.DimGray;
            (Pict_Close_Down as ISupportInitialize).EndInit();
            (Pict_Close_Normal as ISupportInitialize).EndInit();
            (Pict_Close_Click as ISupportInitialize).EndInit();
            (Pict_Close as ISupportInitialize).EndInit();
            (Pict_Start as ISupportInitialize).EndInit();
            (Pict_Start_Original as ISupportInitialize).EndInit();
            (Pict_Start_Down as ISupportInitialize).EndInit();
            (Pict_Start_Click as ISupportInitialize).EndInit();
            (Pict_Start_Disabled as ISupportInitialize).EndInit();
            (Pict_Cancel as ISupportInitialize).EndInit();
            (Pict_Cancel_Original as ISupportInitialize).EndInit();
            (Pict_Cancel_Down as ISupportInitialize).EndInit();
            (Pict_Cancel_Click as ISupportInitialize).EndInit();
            (Pict_Cancel_Disable as ISupportInitialize).EndInit();
            (Pict_FullCheck as ISupportInitialize).EndInit();
            (Pict_FullCheck_Original as ISupportInitialize).EndInit();
            (Pict_FullCheck_Down as ISupportInitialize).EndInit();
            (Pict_FullCheck_Click as ISupportInitialize).EndInit();
            (Pict_FullCheck_Disabled as ISupportInitialize).EndInit();
            (Pict_Settings as ISupportInitialize).EndInit();
            (Pict_Settings_Original as ISupportInitialize).EndInit();
            (Pict_Settings_Down as ISupportInitialize).EndInit();
            (Pict_Settings_Click as ISupportInitialize).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Hover image for the close button, kept hidden and only read as an image source by the
        /// Pict_Close handlers.
        /// </summary>
        private PictureBox _Pict_Close_Down;

        /// <summary>
        /// Plain control properties like this one only store the field. The Synchronized attribute
        /// makes the setter lock the form instance while it runs.
        /// </summary>
        internal virtual PictureBox Pict_Close_Down
        {
            get
            {
                return _Pict_Close_Down;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Pict_Close_Down = value;
            }
        }

        /// <summary>
        /// Normal close image, copied to Pict_Close at Load and restored on MouseLeave.
        /// </summary>
        private PictureBox _Pict_Close_Normal;

        internal virtual PictureBox Pict_Close_Normal
        {
            get
            {
                return _Pict_Close_Normal;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Pict_Close_Normal = value;
            }
        }

        /// <summary>
        /// Pressed close image, shown on Pict_Close MouseDown.
        /// </summary>
        private PictureBox _Pict_Close_Click;

        internal virtual PictureBox Pict_Close_Click
        {
            get
            {
                return _Pict_Close_Click;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Pict_Close_Click = value;
            }
        }

        private PictureBox _Pict_Close;

        internal virtual PictureBox Pict_Close
        {
            get
            {
                return _Pict_Close;
            }

            // The setter unhooks the five handlers from the previous control before storing the
            // new one and hooking them again. Reassigning the property therefore moves the
            // handlers rather than adding a second copy.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                // The delegates are built fresh on each call. Removal still matches because
                // delegates to the same method on the same instance compare equal.
                MouseEventHandler MouseDown = Pict_Close_MouseDown;
                EventHandler MouseEnter = Pict_Close_MouseEnter;
                EventHandler MouseLeave = Pict_Close_MouseLeave;
                EventHandler Click = Pict_Close_Click_1;
                MouseEventHandler MouseUp = Pict_Close_MouseUp;
                if (_Pict_Close != null)
                {
                    _Pict_Close.MouseDown -= MouseDown;
                    _Pict_Close.MouseEnter -= MouseEnter;
                    _Pict_Close.MouseLeave -= MouseLeave;
                    _Pict_Close.Click -= Click;
                    _Pict_Close.MouseUp -= MouseUp;
                }

                _Pict_Close = value;
                if (_Pict_Close != null)
                {
                    _Pict_Close.MouseDown += MouseDown;
                    _Pict_Close.MouseEnter += MouseEnter;
                    _Pict_Close.MouseLeave += MouseLeave;
                    _Pict_Close.Click += Click;
                    _Pict_Close.MouseUp += MouseUp;
                }
            }
        }

        private PictureBox _Pict_Start;

        internal virtual PictureBox Pict_Start
        {
            get
            {
                return _Pict_Start;
            }

            // Same unhook-then-hook pattern. Every Pict_Start handler tests Start_IsDisabled, so
            // the events stay wired while the button only shows its disabled image.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                MouseEventHandler MouseDown = Pict_Start_MouseDown;
                EventHandler MouseEnter = Pict_Start_MouseEnter;
                EventHandler MouseLeave = Pict_Start_MouseLeave;
                EventHandler Click = Pict_Start_Click_1;
                MouseEventHandler MouseUp = Pict_Start_MouseUp;
                if (_Pict_Start != null)
                {
                    _Pict_Start.MouseDown -= MouseDown;
                    _Pict_Start.MouseEnter -= MouseEnter;
                    _Pict_Start.MouseLeave -= MouseLeave;
                    _Pict_Start.Click -= Click;
                    _Pict_Start.MouseUp -= MouseUp;
                }

                _Pict_Start = value;
                if (_Pict_Start != null)
                {
                    _Pict_Start.MouseDown += MouseDown;
                    _Pict_Start.MouseEnter += MouseEnter;
                    _Pict_Start.MouseLeave += MouseLeave;
                    _Pict_Start.Click += Click;
                    _Pict_Start.MouseUp += MouseUp;
                }
            }
        }

        /// <summary>
        /// Enabled start image, applied by Client_Update_OK and ProcessDownloadCancel and restored
        /// on MouseLeave.
        /// </summary>
        private PictureBox _Pict_Start_Original;

        internal virtual PictureBox Pict_Start_Original
        {
            get
            {
                return _Pict_Start_Original;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Pict_Start_Original = value;
            }
        }

        /// <summary>
        /// Hover start image, also shown again on MouseUp.
        /// </summary>
        private PictureBox _Pict_Start_Down;

        internal virtual PictureBox Pict_Start_Down
        {
            get
            {
                return _Pict_Start_Down;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Pict_Start_Down = value;
            }
        }

        /// <summary>
        /// Pressed start image, shown on MouseDown while Start is enabled.
        /// </summary>
        private PictureBox _Pict_Start_Click;

        internal virtual PictureBox Pict_Start_Click
        {
            get
            {
                return _Pict_Start_Click;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Pict_Start_Click = value;
            }
        }

        /// <summary>
        /// Disabled start image, shown from Load until a run ends and again when a Full Check
        /// begins.
        /// </summary>
        private PictureBox _Pict_Start_Disabled;

        internal virtual PictureBox Pict_Start_Disabled
        {
            get
            {
                return _Pict_Start_Disabled;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Pict_Start_Disabled = value;
            }
        }

        private Label _Label1;

        internal virtual Label Label1
        {
            get
            {
                return _Label1;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Label1 = value;
            }
        }

        private Label _Label2;

        internal virtual Label Label2
        {
            get
            {
                return _Label2;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Label2 = value;
            }
        }

        /// <summary>
        /// lblStatus carries whole-run messages. UpdateUIElements hides it while per-file text
        /// shows in lblStatusDownload, and the methods that end a run make it visible again.
        /// </summary>
        private Label _lblStatus;

        internal virtual Label lblStatus
        {
            get
            {
                return _lblStatus;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _lblStatus = value;
            }
        }

        /// <summary>
        /// The designer creates this timer enabled with a 1000 ms interval, so each Tick measures
        /// one second of downloading. ProcessNextDownload and ProcessDownloadCancel stop it, and
        /// Update_MainDownloaderGUIInit restarts it for each file.
        /// </summary>
        private Timer _tmrDownloadSpeed;

        internal virtual Timer tmrDownloadSpeed
        {
            get
            {
                return _tmrDownloadSpeed;
            }

            // Moving Tick onto the new timer here is how tmrDownloadSpeed_Tick gets attached when
            // InitializeComponent assigns the timer.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                EventHandler Tick = tmrDownloadSpeed_Tick;
                if (_tmrDownloadSpeed != null)
                {
                    _tmrDownloadSpeed.Tick -= Tick;
                }

                _tmrDownloadSpeed = value;
                if (_tmrDownloadSpeed != null)
                {
                    _tmrDownloadSpeed.Tick += Tick;
                }
            }
        }

        private PictureBox _Pict_Cancel;

        internal virtual PictureBox Pict_Cancel
        {
            get
            {
                return _Pict_Cancel;
            }

            // The Cancel handlers test Cancel_IsDisabled. That flag is false from construction, so
            // Cancel already works during the first automatic check.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                EventHandler Click = Pict_Cancel_Click_1;
                MouseEventHandler MouseDown = Pict_Cancel_MouseDown;
                EventHandler MouseEnter = Pict_Cancel_MouseEnter;
                EventHandler MouseLeave = Pict_Cancel_MouseLeave;
                MouseEventHandler MouseUp = Pict_Cancel_MouseUp;
                if (_Pict_Cancel != null)
                {
                    _Pict_Cancel.Click -= Click;
                    _Pict_Cancel.MouseDown -= MouseDown;
                    _Pict_Cancel.MouseEnter -= MouseEnter;
                    _Pict_Cancel.MouseLeave -= MouseLeave;
                    _Pict_Cancel.MouseUp -= MouseUp;
                }

                _Pict_Cancel = value;
                if (_Pict_Cancel != null)
                {
                    _Pict_Cancel.Click += Click;
                    _Pict_Cancel.MouseDown += MouseDown;
                    _Pict_Cancel.MouseEnter += MouseEnter;
                    _Pict_Cancel.MouseLeave += MouseLeave;
                    _Pict_Cancel.MouseUp += MouseUp;
                }
            }
        }

        /// <summary>
        /// Enabled cancel image, shown at Load and whenever a Full Check starts.
        /// </summary>
        private PictureBox _Pict_Cancel_Original;

        internal virtual PictureBox Pict_Cancel_Original
        {
            get
            {
                return _Pict_Cancel_Original;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Pict_Cancel_Original = value;
            }
        }

        private PictureBox _Pict_Cancel_Down;

        internal virtual PictureBox Pict_Cancel_Down
        {
            get
            {
                return _Pict_Cancel_Down;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Pict_Cancel_Down = value;
            }
        }

        private PictureBox _Pict_Cancel_Click;

        internal virtual PictureBox Pict_Cancel_Click
        {
            get
            {
                return _Pict_Cancel_Click;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Pict_Cancel_Click = value;
            }
        }

        /// <summary>
        /// Disabled cancel image, applied when a run finishes or is cancelled.
        /// </summary>
        private PictureBox _Pict_Cancel_Disable;

        internal virtual PictureBox Pict_Cancel_Disable
        {
            get
            {
                return _Pict_Cancel_Disable;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Pict_Cancel_Disable = value;
            }
        }

        private PictureBox _Pict_FullCheck;

        internal virtual PictureBox Pict_FullCheck
        {
            get
            {
                return _Pict_FullCheck;
            }

            // These handlers test FullCheck_IsEnabled, which has the opposite sense to the Start
            // and Cancel flags: true means clickable.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                MouseEventHandler MouseDown = Pict_FullCheck_MouseDown;
                EventHandler MouseEnter = Pict_FullCheck_MouseEnter;
                EventHandler MouseLeave = Pict_FullCheck_MouseLeave;
                MouseEventHandler MouseUp = Pict_FullCheck_MouseUp;
                EventHandler Click = Pict_FullCheck_Click_1;
                if (_Pict_FullCheck != null)
                {
                    _Pict_FullCheck.MouseDown -= MouseDown;
                    _Pict_FullCheck.MouseEnter -= MouseEnter;
                    _Pict_FullCheck.MouseLeave -= MouseLeave;
                    _Pict_FullCheck.MouseUp -= MouseUp;
                    _Pict_FullCheck.Click -= Click;
                }

                _Pict_FullCheck = value;
                if (_Pict_FullCheck != null)
                {
                    _Pict_FullCheck.MouseDown += MouseDown;
                    _Pict_FullCheck.MouseEnter += MouseEnter;
                    _Pict_FullCheck.MouseLeave += MouseLeave;
                    _Pict_FullCheck.MouseUp += MouseUp;
                    _Pict_FullCheck.Click += Click;
                }
            }
        }

        /// <summary>
        /// Enabled Full Check image, applied when a run ends.
        /// </summary>
        private PictureBox _Pict_FullCheck_Original;

        internal virtual PictureBox Pict_FullCheck_Original
        {
            get
            {
                return _Pict_FullCheck_Original;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Pict_FullCheck_Original = value;
            }
        }

        private PictureBox _Pict_FullCheck_Down;

        internal virtual PictureBox Pict_FullCheck_Down
        {
            get
            {
                return _Pict_FullCheck_Down;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Pict_FullCheck_Down = value;
            }
        }

        private PictureBox _Pict_FullCheck_Click;

        internal virtual PictureBox Pict_FullCheck_Click
        {
            get
            {
                return _Pict_FullCheck_Click;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Pict_FullCheck_Click = value;
            }
        }

        /// <summary>
        /// Disabled Full Check image, shown from Load and while a Full Check is running.
        /// </summary>
        private PictureBox _Pict_FullCheck_Disabled;

        internal virtual PictureBox Pict_FullCheck_Disabled
        {
            get
            {
                return _Pict_FullCheck_Disabled;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Pict_FullCheck_Disabled = value;
            }
        }

        private PictureBox _Pict_Settings;

        internal virtual PictureBox Pict_Settings
        {
            get
            {
                return _Pict_Settings;
            }

            // The settings button's handlers check no flag, so it responds in every state.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                EventHandler Click = Pict_Settings_Click_1;
                MouseEventHandler MouseDown = Pict_Settings_MouseDown;
                EventHandler MouseEnter = Pict_Settings_MouseEnter;
                EventHandler MouseLeave = Pict_Settings_MouseLeave;
                MouseEventHandler MouseUp = Pict_Settings_MouseUp;
                if (_Pict_Settings != null)
                {
                    _Pict_Settings.Click -= Click;
                    _Pict_Settings.MouseDown -= MouseDown;
                    _Pict_Settings.MouseEnter -= MouseEnter;
                    _Pict_Settings.MouseLeave -= MouseLeave;
                    _Pict_Settings.MouseUp -= MouseUp;
                }

                _Pict_Settings = value;
                if (_Pict_Settings != null)
                {
                    _Pict_Settings.Click += Click;
                    _Pict_Settings.MouseDown += MouseDown;
                    _Pict_Settings.MouseEnter += MouseEnter;
                    _Pict_Settings.MouseLeave += MouseLeave;
                    _Pict_Settings.MouseUp += MouseUp;
                }
            }
        }

        private PictureBox _Pict_Settings_Original;

        internal virtual PictureBox Pict_Settings_Original
        {
            get
            {
                return _Pict_Settings_Original;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Pict_Settings_Original = value;
            }
        }

        private PictureBox _Pict_Settings_Down;

        internal virtual PictureBox Pict_Settings_Down
        {
            get
            {
                return _Pict_Settings_Down;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Pict_Settings_Down = value;
            }
        }

        private PictureBox _Pict_Settings_Click;

        internal virtual PictureBox Pict_Settings_Click
        {
            get
            {
                return _Pict_Settings_Click;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Pict_Settings_Click = value;
            }
        }

        /// <summary>
        /// Per-file status such as the file being checked or downloaded, written only through
        /// UpdateUIElements while a run is active.
        /// </summary>
        private Label _lblStatusDownload;

        internal virtual Label lblStatusDownload
        {
            get
            {
                return _lblStatusDownload;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _lblStatusDownload = value;
            }
        }

        /// <summary>
        /// Shows bytes done, file size and speed for the current download. It is cleared between
        /// files and on cancel.
        /// </summary>
        private Label _lblStatusSize;

        internal virtual Label lblStatusSize
        {
            get
            {
                return _lblStatusSize;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _lblStatusSize = value;
            }
        }

        /// <summary>
        /// Counts bytes of the current download. Update_MainDownloaderGUIInit sets Maximum to the
        /// file size, and progress events set Value.
        /// </summary>
        private ProgressBar _Progress_File;

        internal virtual ProgressBar Progress_File
        {
            get
            {
                return _Progress_File;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Progress_File = value;
            }
        }

        /// <summary>
        /// Counts finished entries. Start_Update sets Maximum to the queue length, and
        /// ProcessNextDownload adds one per entry.
        /// </summary>
        private ProgressBar _Progress_Total;

        internal virtual ProgressBar Progress_Total
        {
            get
            {
                return _Progress_Total;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Progress_Total = value;
            }
        }

        /// <summary>
        /// Placeholder over the news area. It is hidden once a page from the update server's host
        /// loads, or it shows the failure text.
        /// </summary>
        private Label _lblBrowserStatus;

        internal virtual Label lblBrowserStatus
        {
            get
            {
                return _lblBrowserStatus;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _lblBrowserStatus = value;
            }
        }

        private Label _lblVersion;

        internal virtual Label lblVersion
        {
            get
            {
                return _lblVersion;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _lblVersion = value;
            }
        }

        private Label _lblLauncherName;

        internal virtual Label lblLauncherName
        {
            get
            {
                return _lblLauncherName;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _lblLauncherName = value;
            }
        }

        /// <summary>
        /// Creates the lists, the two invoke delegates and the browser before InitializeComponent,
        /// and hooks Load and MouseDown. The browser is positioned and added to Controls later, by
        /// InitializeWebBrowser.
        /// </summary>
        public frmUpdater()
        {
            Files = new System.Collections.Generic.List<UpdateFile>();
            FilesFullCheck = new System.Collections.Generic.List<UpdateFile>();
            // Calling BeginInvoke on these delegates runs Get_Files and UpdateUIElements on
            // thread-pool threads, which is why any UI work reached from them is marshalled back
            // with Invoke.
            GetFilesDelegate = new GetFilesInvoker(Get_Files);
            GUIUpdateDelegate = new UIElementUpdateInvoker(UpdateUIElements);
            // GetTempPath ends with a directory separator, so later code appends the staging
            // folder name straight onto this string.
            WindowsTemp = Path.GetTempPath();
            // Assigning through the property hooks DocumentCompleted, NavigateError and Navigating
            // before the first navigation.
            WebBrowser = new WebBrowserExtensibility.WebBrowser2();
            MouseDown += new MouseEventHandler(frmUpdater_MouseDown);
            Load += new EventHandler(frmUpdater_Load);
            InitializeComponent();
        }

        /// <summary>
        /// ReleaseCapture and SendMessage together let frmUpdater_MouseDown start a window drag on
        /// this borderless form.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "ReleaseCapture", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern void ReleaseCapture();

        /// <summary>
        /// Declared with int parameters, so the caller casts the form handle to int.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "SendMessageA", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern void SendMessage(int hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// A non-client left-button-down with HTCAPTION makes Windows treat a press anywhere on the
        /// form as a press on a title bar, starting its normal window move.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 0xA1;
        private const int HTCAPTION = 0x2;
        /// <summary>
        /// Current_Client_Revision comes from vn.ini, or is 0 for a Full Check.
        /// Client_Latest_Revision is the server's revision, written back to vn.ini only after every
        /// queued file is done.
        /// </summary>
        private int Current_Client_Revision, Client_Latest_Revision;

        private A3FileDownloader _FileDownloader;

        /// <summary>
        /// Fetches the update list as text. Its complete handler passes the reply to
        /// Check_New_Version.
        /// </summary>
        private A3FileDownloader FileDownloader
        {
            get
            {
                return _FileDownloader;
            }

            // Setting this to null unhooks the complete, error and stopped handlers, so a released
            // instance's later events no longer reach the form.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                A3FileDownloader.FileDownloadCompleteEventHandlerEventHandler FileDownloadCompleteEventHandler = FileDownloader_FileDownloadCompleteEventHandler;
                A3FileDownloader.FileDownloadErrorEventHandlerEventHandler FileDownloadErrorEventHandler = FileDownloader_FileDownloadErrorEventHandler;
                A3FileDownloader.FileDownloadStoppedEventHandlerEventHandler FileDownloadStoppedEventHandler = FileDownloader_FileDownloadStoppedEventHandler;
                if (_FileDownloader != null)
                {
                    _FileDownloader.FileDownloadCompleteEventHandler -= FileDownloadCompleteEventHandler;
                    _FileDownloader.FileDownloadErrorEventHandler -= FileDownloadErrorEventHandler;
                    _FileDownloader.FileDownloadStoppedEventHandler -= FileDownloadStoppedEventHandler;
                }

                _FileDownloader = value;
                if (_FileDownloader != null)
                {
                    _FileDownloader.FileDownloadCompleteEventHandler += FileDownloadCompleteEventHandler;
                    _FileDownloader.FileDownloadErrorEventHandler += FileDownloadErrorEventHandler;
                    _FileDownloader.FileDownloadStoppedEventHandler += FileDownloadStoppedEventHandler;
                }
            }
        }

        private A3FileDownloader _FileDownloader_Main;

        /// <summary>
        /// Downloads one update archive at a time into the staging folder. Get_Files creates a new
        /// instance per file, and ProcessNextDownload or a cancel sets it back to null.
        /// </summary>
        private A3FileDownloader FileDownloader_Main
        {
            get
            {
                return _FileDownloader_Main;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                A3FileDownloader.AmountDownloadedChangedEventHandlerEventHandler AmountDownloadedChangedEventHandler = FileDownloader_Main_AmountDownloadedChangedEventHandler;
                // The form's complete handler takes no argument, so the string result passed by
                // the event is dropped here.
                A3FileDownloader.FileDownloadCompleteEventHandlerEventHandler FileDownloadCompleteEventHandler = Result => FileDownloader_Main_FileDownloadCompleteEventHandler();
                A3FileDownloader.FileDownloadErrorEventHandlerEventHandler FileDownloadErrorEventHandler = FileDownloader_Main_FileDownloadErrorEventHandler;
                A3FileDownloader.FileDownloadSizeObtainedEventHandlerEventHandler FileDownloadSizeObtainedEventHandler = FileDownloader_Main_FileDownloadSizeObtainedEventHandler;
                A3FileDownloader.FileDownloadStoppedEventHandlerEventHandler FileDownloadStoppedEventHandler = FileDownloader_Main_FileDownloadStoppedEventHandler;
                if (_FileDownloader_Main != null)
                {
                    _FileDownloader_Main.AmountDownloadedChangedEventHandler -= AmountDownloadedChangedEventHandler;
                    _FileDownloader_Main.FileDownloadCompleteEventHandler -= FileDownloadCompleteEventHandler;
                    _FileDownloader_Main.FileDownloadErrorEventHandler -= FileDownloadErrorEventHandler;
                    _FileDownloader_Main.FileDownloadSizeObtainedEventHandler -= FileDownloadSizeObtainedEventHandler;
                    _FileDownloader_Main.FileDownloadStoppedEventHandler -= FileDownloadStoppedEventHandler;
                }

                _FileDownloader_Main = value;
                if (_FileDownloader_Main != null)
                {
                    _FileDownloader_Main.AmountDownloadedChangedEventHandler += AmountDownloadedChangedEventHandler;
                    _FileDownloader_Main.FileDownloadCompleteEventHandler += FileDownloadCompleteEventHandler;
                    _FileDownloader_Main.FileDownloadErrorEventHandler += FileDownloadErrorEventHandler;
                    _FileDownloader_Main.FileDownloadSizeObtainedEventHandler += FileDownloadSizeObtainedEventHandler;
                    _FileDownloader_Main.FileDownloadStoppedEventHandler += FileDownloadStoppedEventHandler;
                }
            }
        }

        private WebBrowserExtensibility.WebBrowser2 _WebBrowser;

        private WebBrowserExtensibility.WebBrowser2 WebBrowser
        {
            get
            {
                return _WebBrowser;
            }

            // Same unhook-then-hook pattern for the browser's completion, error and navigation
            // events.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                WebBrowserDocumentCompletedEventHandler DocumentCompleted = WebBrowser_DocumentCompleted;
                WebBrowserExtensibility.WebBrowserNavigateErrorEventHandler NavigateError = WebBrowser_NavigateError;
                WebBrowserNavigatingEventHandler Navigating = WebBrowser_Navigating;
                if (_WebBrowser != null)
                {
                    _WebBrowser.DocumentCompleted -= DocumentCompleted;
                    _WebBrowser.NavigateError -= NavigateError;
                    _WebBrowser.Navigating -= Navigating;
                }

                _WebBrowser = value;
                if (_WebBrowser != null)
                {
                    _WebBrowser.DocumentCompleted += DocumentCompleted;
                    _WebBrowser.NavigateError += NavigateError;
                    _WebBrowser.Navigating += Navigating;
                }
            }
        }

        /// <summary>
        /// Updater_Step is 0 while a run may proceed and 99 after a cancel. At 99, a later page
        /// load starts no check, and a finished list download is ignored.
        /// </summary>
        private byte Updater_Step;
        private IniFile objIniFile;
        /// <summary>
        /// Files is the pending queue, always consumed from index 0. FilesFullCheck keeps every
        /// entry of a Full Check so that FullCheckCleanup can tell which Data files to keep.
        /// </summary>
        private System.Collections.Generic.List<UpdateFile> Files;
        private System.Collections.Generic.List<UpdateFile> FilesFullCheck;
        /// <summary>
        /// The entry in progress. Get_Files sets it on a worker thread, and the download-complete
        /// handler, UnZipFailed and ProcessNextDownload read it, so only one entry is handled at a
        /// time.
        /// </summary>
        private UpdateFile UpdatingFile;
        /// <summary>
        /// Cancel_IsDisabled doubles as the run-stopped flag: while it is true, Get_Files,
        /// UpdateUIElements, ProcessNextDownload and the main download-complete handler do nothing.
        /// </summary>
        private bool Start_IsDisabled, Cancel_IsDisabled, FullCheck_IsEnabled, IsFullCheckMode;
        /// <summary>
        /// Filled by ZipExtract.Extract through ref and shown to the user by UnZipFailed.
        /// </summary>
        private string errorMessage;

        /// <summary>
        /// Only left-button presses start a drag. ReleaseCapture first drops the mouse capture the
        /// press gave the form, so the posted message is handled as a fresh press on the caption.
        /// </summary>
        private void frmUpdater_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ReleaseCapture();
                SendMessage((int)Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0);
            }
        }

        private void Pict_Close_Normal_MouseEnter(object sender, EventArgs e)
        {
            Pict_Close_Normal.Image = Pict_Close_Down.Image;
        }

        private void Pict_Close_Down_MouseDown(object sender, MouseEventArgs e)
        {
            Pict_Close_Down.Visible = false;
            Pict_Close_Click.Visible = true;
        }

        private void Pict_Close_Down_MouseLeave(object sender, EventArgs e)
        {
            Pict_Close_Normal.Image = Pict_Close_Down.Image;
        }

        /// <summary>
        /// Adds an extended style bit to the form's window. CreateParams is read when the window
        /// handle is created, so the bit is in place from the first paint.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;
                cp.ExStyle |= 0x2000000;
                return cp;
            }
        }

        /// <summary>
        /// Places the browser over the news area but keeps it hidden. WebBrowser_DocumentCompleted
        /// reveals it only when the loaded page comes from the update server's host.
        /// </summary>
        private void InitializeWebBrowser()
        {
            WebBrowser.Height = 443;
            WebBrowser.Width = 778;
            WebBrowser.Left = 8;
            WebBrowser.Top = 44;
            WebBrowser.Visible = false;
            WebBrowser.AllowWebBrowserDrop = false;
            WebBrowser.IsWebBrowserContextMenuEnabled = false;
            // Script errors from the page are suppressed instead of being shown as dialogs.
            WebBrowser.ScriptErrorsSuppressed = true;
            Controls.Add(WebBrowser);
            // The version in the query string is what WebBrowser_Navigating looks for, so this
            // page loads inside the form while links without it are handed to the system browser.
            WebBrowser.Navigate(UpdateServer + "/updater/index.html?version=" + My.MyProject.Application.Info.Version.ToString());
        }

        // The update server's address, from App.config.
        private static readonly string UpdateServer = System.Configuration.ConfigurationManager.AppSettings["UpdateServer"];
        /// <summary>
        /// Set once the news page fails. After that, DocumentCompleted no longer tries to reveal
        /// the browser.
        /// </summary>
        private bool isNavigateError;
        

        /// <summary>
        /// Does two jobs: it reveals the news page on its first good load and, on the first
        /// completed load of any kind, starts the update-list request.
        /// </summary>
        private void WebBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            if (!WebBrowser.Visible && !isNavigateError)
            {
                // A page from another host, such as a redirect target, counts as a failure: the
                // browser stays hidden and the label shows the error text.
                if (WebBrowser.Url.Host == new Uri(UpdateServer).Host)
                {
                    WebBrowser.Visible = true;
                    lblBrowserStatus.Visible = false;
                }
                else
                {
                    isNavigateError = true;
                    lblBrowserStatus.Text = "Unable to load News and Events..";
                }
            }

            // WebBrowserNavComplete ensures the request starts only once, even though
            // DocumentCompleted fires again for frames or later navigations.
            if (!WebBrowserNavComplete)
            {
                // Skipped during a Full Check, which makes its own request, and after a cancel
                // (step 99). The flag below is still set, so no later load starts a check either.
                if (!IsFullCheckMode & !(Updater_Step == 99))
                {
                    lblStatusDownload.Text = "";
                    lblStatus.Visible = true;
                    lblStatus.Text = "Getting Update Information";
                    FileDownloader = new A3FileDownloader();
                    // The server is asked for changes since the installed revision. For example,
                    // revision 5 sends ver=5, and a fresh install sends ver=0.
                    FileDownloader.DownloadStringWithProgress(UpdateServer + "/client/updater/get-updates?ver=" + Conversions.ToString(Current_Client_Revision));
                }

                WebBrowserNavComplete = true;
            }
        }

        /// <summary>
        /// Marks the page as failed so that DocumentCompleted will not reveal the browser. The
        /// update check is started only from DocumentCompleted, not here.
        /// </summary>
        private void WebBrowser_NavigateError(object sender, WebBrowserExtensibility.WebBrowserNavigateErrorEventArgs e)
        {
            isNavigateError = true;
            lblBrowserStatus.Text = "Unable to load News and Events..";
        }

        /// <summary>
        /// Sets every button to its starting image: Start and Full Check disabled, Cancel enabled.
        /// It then opens the news page, reads the installed revision, and prepares the folders and
        /// ini files the run needs.
        /// </summary>
        private void frmUpdater_Load(object sender, EventArgs e)
        {
            lblVersion.Text = "Version: " + My.MyProject.Application.Info.Version.ToString();
            Pict_Close.Image = Pict_Close_Normal.Image;
            Pict_Start.Image = Pict_Start_Disabled.Image;
            Pict_Cancel.Image = Pict_Cancel_Original.Image;
            Pict_FullCheck.Image = Pict_FullCheck_Disabled.Image;
            Pict_Settings.Image = Pict_Settings_Original.Image;
            // With FullCheck_IsEnabled false, Full Check ignores clicks until the first check
            // ends in Client_Update_OK or ProcessDownloadCancel.
            FullCheck_IsEnabled = false;
            // Start stays disabled until Client_Update_OK or ProcessDownloadCancel enables it.
            Start_IsDisabled = true;
            InitializeWebBrowser();
            objIniFile = new IniFile(Application.StartupPath + @"\Data\vn.ini");
            // A missing key gives the default "0", so a fresh install starts from revision 0 and
            // receives the full list. A non-numeric value makes ToInteger throw.
            Current_Client_Revision = Conversions.ToInteger(objIniFile.GetString("Updater", "Revision", "0"));
            // The ini object is dropped right after the read. The same field is reused below for
            // setup.ini.
            objIniFile = null;

            // The staging folder and its Data subfolder must exist before downloads are written
            // under them.
            if (!Directory.Exists(WindowsTemp + "GarleNixUpdater"))
            {
                Directory.CreateDirectory(WindowsTemp + "GarleNixUpdater" + @"\");
            }

            if (!Directory.Exists(WindowsTemp + @"GarleNixUpdater\Data\"))
            {
                Directory.CreateDirectory(WindowsTemp + @"GarleNixUpdater\Data" + @"\");
            }

            // The install's Data and Emblem folders are created if absent. Data is where DATAFILE
            // entries are extracted and where FullCheckCleanup looks.
            if (!Directory.Exists(Application.StartupPath + @"\Data"))
            {
                Directory.CreateDirectory(Application.StartupPath + @"\Data" + @"\");
            }

            if (!Directory.Exists(Application.StartupPath + @"\Emblem"))
            {
                Directory.CreateDirectory(Application.StartupPath + @"\Emblem" + @"\");
            }

            if (!File.Exists(Application.StartupPath + @"\Data\vn.ini"))
            {
                // Creates an empty vn.ini. Dispose closes the stream File.Create returns, so the
                // file is not left locked for later writes.
                File.Create(Application.StartupPath + @"\Data\vn.ini").Dispose();
            }

            // setup.ini is written from the embedded resource when it is missing, or when its
            // A3Settings Version is anything other than 1. In that case the existing file is
            // replaced.
            if (!File.Exists(Application.StartupPath + @"\setup.ini"))
            {
                File.WriteAllText(Application.StartupPath + @"\setup.ini", Resources.setup);
            }
            else
            {
                objIniFile = new IniFile(Application.StartupPath + @"\setup.ini");
                if (objIniFile.GetInteger("A3Settings", "Version", 0) != 1)
                {
                    File.WriteAllText(Application.StartupPath + @"\setup.ini", Resources.setup);
                }
            }

            Resolution.Initialize();
            // Removes three DLLs left in the startup folder by an older updater, if they are
            // present.
            OldUpdaterCleanup();
            // Step 0 lets the first list reply reach Check_New_Version.
            Updater_Step = 0;
        }

        private void OldUpdaterCleanup()
        {
            string[] OldUpdaterCleanupList = { @"\unrar.dll", @"\UnRARNET.dll", @"\DSETUP.dll" };
            for (int i = 0; i < OldUpdaterCleanupList.Length; i++)
            {
                if (File.Exists(Application.StartupPath + OldUpdaterCleanupList[i]))
                {
                    File.Delete(Application.StartupPath + OldUpdaterCleanupList[i]);
                }
            }
        }

        /// <summary>
        /// The finished state: Start and Full Check enabled, Cancel disabled.
        /// </summary>
        private void Client_Update_OK()
        {
            Start_IsDisabled = false;
            Pict_Start.Image = Pict_Start_Original.Image;
            Pict_Cancel.Image = Pict_Cancel_Disable.Image;
            Cancel_IsDisabled = true;
            Pict_FullCheck.Image = Pict_FullCheck_Original.Image;
            FullCheck_IsEnabled = true;
        }

        /// <summary>
        /// Receives the file array from the server reply. Each item needs Filename, Checksum1,
        /// Checksum2 and a numeric Filetype string; a missing field or a bad number throws into
        /// Check_New_Version's catch.
        /// </summary>
        void Start_Update(ref JArray jsonInput)
        {
            var FileEntries = new System.Collections.Generic.List<UpdateFile>();
            foreach (var jsonObj in jsonInput.Children())
            {
                var jsonObj_info = (JObject)jsonObj;
                UpdateFile FileEntry = new UpdateFile((string)jsonObj_info.GetValue("Filename"), (string)jsonObj_info.GetValue("Checksum1"), (string)jsonObj_info.GetValue("Checksum2"), (FileType)int.Parse((string)jsonObj_info.GetValue("Filetype")));
                // Every entry must resolve inside both the install folder and the staging folder.
                // One bad entry throws and drops the whole list, because nothing is queued until
                // this loop has finished.
                if (!IsInsideFolder(Application.StartupPath, FileEntry.GetFilenameWithPath()) || !IsInsideFolder(WindowsTemp + "GarleNixUpdater", FileEntry.GetFilenameWithPath()))
                {
                    throw new InvalidDataException("Invalid file path in update list: " + FileEntry.Filename);
                }

                FileEntries.Add(FileEntry);
            }

            // Entries are queued only after all of them pass. In Full Check mode they are also
            // kept in FilesFullCheck for the cleanup at the end.
            foreach (var FileEntry in FileEntries)
            {
                Files.Add(FileEntry);
                if (IsFullCheckMode)
                {
                    FilesFullCheck.Add(FileEntry);
                }
            }

            // For example, 3 entries give Maximum 3, and ProcessNextDownload raises Value to 3 by
            // the end of the run.
            Progress_Total.Maximum = Files.Count;
            // Processing starts on a thread-pool thread with the first entry. If nothing is
            // queued, Files[0] throws here, and Check_New_Version reports that as a failed check.
            GetFilesDelegate.BeginInvoke(Files[0], null, null);
        }

        /// <summary>
        /// Resolves base plus relative path to an absolute path and tests, ignoring case, whether
        /// that path begins with the base folder.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string relativePath)
        {
            string basePath = Path.GetFullPath(baseFolder);
            // The trailing separator stops a sibling folder such as C:\GameX from passing as
            // inside C:\Game.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            // GetFullPath collapses ".." segments. For example, base C:\Game\ with "..\x.dll"
            // resolves to C:\x.dll, which fails the prefix test.
            string fullPath = Path.GetFullPath(basePath + relativePath);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private delegate void GetFilesInvoker(UpdateFile File);

        private GetFilesInvoker GetFilesDelegate;

        /// <summary>
        /// Runs off the UI thread. A local file whose MD5 equals Checksum is kept and skipped. A
        /// missing or different file is downloaded into the staging folder.
        /// </summary>
        private void Get_Files(UpdateFile UpdateFile)
        {
            // Invoke blocks this worker until the UI thread has reset the file bar, so the reset
            // happens before any new progress arrives.
            this.Invoke(new MethodInvoker(() => Progress_File.Value = 0));
            // Once Cancel_IsDisabled is true (idle or cancelled), the chain stops here and no
            // further file is started.
            if (!Cancel_IsDisabled)
            {
                // UpdatingFile is read later by the download and extract handlers, so it must be
                // set before the download starts.
                UpdatingFile = UpdateFile;
                bool FileIsCurrent = false;
                if (File.Exists(Application.StartupPath + @"\" + UpdateFile.GetFilenameWithPath()))
                {
                    // BeginInvoke sends the status text through another pool thread, and
                    // UpdateUIElements then hops to the UI thread.
                    GUIUpdateDelegate.BeginInvoke("Checking File - " + UpdateFile.Filename, null, null);
                    MD5 FileChecksum = new MD5();
                    if (FileChecksum.MD5CalcFile(Application.StartupPath + @"\" + UpdateFile.GetFilenameWithPath()) == UpdateFile.Checksum)
                    {
                        FileIsCurrent = true;
                    }
                    else
                    {
                        FileIsCurrent = false;
                    }
                }
                else
                {
                    FileIsCurrent = false;
                }

                if (!FileIsCurrent)
                {
                    GUIUpdateDelegate.BeginInvoke("Downloading File - " + UpdateFile.Filename, null, null);
                    // A new downloader per file. Assigning it hooks the size, progress, complete,
                    // error and stopped handlers.
                    FileDownloader_Main = new A3FileDownloader();
                    // The remote path is the update root plus the entry's relative path, and the
                    // download is saved to the same relative path under the staging folder.
                    FileDownloader_Main.DownloadFileWithProgress(UpdateServer + "/client/updater" + "/" + UpdateFile.GetFilenameWithPath(), WindowsTemp + @"GarleNixUpdater\" + UpdateFile.GetFilenameWithPath());
                }
                else
                {
                    // An up-to-date file goes straight to ProcessNextDownload, which marshals
                    // itself to the UI thread.
                    ProcessNextDownload();
                }
            }
        }

        /// <summary>
        /// Deletes every file directly in the install's Data folder whose name matches no DATAFILE
        /// entry of the Full Check list, ignoring case. For example, with one DATAFILE entry
        /// "A.CEF", Data\a.cef stays and Data\b.cef is deleted. Subfolders are not visited.
        /// </summary>
        private void FullCheckCleanup()
        {
            foreach (string sFile in Directory.GetFiles(Application.StartupPath + @"\Data"))
            {
                string sFilename = Path.GetFileName(sFile);
                bool fileFound = false;
                foreach (var updateFile in FilesFullCheck)
                {
                    if (updateFile.FileType == FileType.DATAFILE && Strings.LCase(updateFile.Filename) == Strings.LCase(sFilename))
                    {
                        fileFound = true;
                        break;
                    }
                }

                if (!fileFound)
                {
                    System.IO.File.Delete(sFile);
                }
            }

            // Cleared so that a later Full Check starts with an empty keep list.
            FilesFullCheck.Clear();
        }

        /// <summary>
        /// Called from worker threads after a skipped file or an extract. It retires UpdatingFile,
        /// then on the UI thread either cancels, finishes the run, or starts the next entry.
        /// </summary>
        private void ProcessNextDownload()
        {
            // The Remove runs before the thread check, so it runs a second time after the Invoke
            // hop.
            Files.Remove(UpdatingFile);
            if (!Cancel_IsDisabled)
            {
                if (InvokeRequired)
                {
                    this.Invoke(new MethodInvoker(ProcessNextDownload));
                    return;
                }

                tmrDownloadSpeed.Enabled = false;
                lblStatusSize.Text = "";
                Progress_Total.Value = checked(Progress_Total.Value + 1);
                Progress_File.Value = 0;
                // A downloader that reports RequestCancelled turns this step into a cancel instead
                // of moving on.
                if ((FileDownloader_Main != null) && FileDownloader_Main.RequestCancelled)
                {
                    ProcessDownloadCancel();
                    return;
                }

                // Setting this to null unhooks the finished downloader's events before the next
                // file creates a new one.
                FileDownloader_Main = null;
                if (Files.Count == 0)
                {
                    lblStatusDownload.Text = "";
                    lblStatus.Visible = true;
                    Progress_File.Value = Progress_File.Maximum;
                    lblStatusSize.Text = "";
                    // In a Full Check, Data files not in the list are removed before the success
                    // message is shown.
                    if (IsFullCheckMode)
                    {
                        lblStatus.Text = "Cleaning Up..";
                        FullCheckCleanup();
                    }

                    lblStatus.Text = "Client Update Has Finished Successsfully";
                    Client_Update_OK();
                    // The revision is written only here, after every entry is done. A cancelled or
                    // failed run keeps the old revision, so the next start asks for the same
                    // changes again.
                    IniFile revisionIniFile = new IniFile(Application.StartupPath + @"\Data\vn.ini");
                    revisionIniFile.WriteString("Updater", "Revision", Conversions.ToString(Client_Latest_Revision));
                }
                else
                {
                    // The next entry is always Files[0], because each finished entry was removed
                    // above.
                    GetFilesDelegate.BeginInvoke(Files[0], null, null);
                }

                // Lets pending paint and input messages run between files.
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Expects a JSON array whose first item holds the server's Version and whose second item
        /// is the file array.
        /// </summary>
        private void Check_New_Version(ref string VersionData)
        {
            try
            {
                JArray jsonObj = JArray.Parse(VersionData);
                // An empty array matches no branch, leaving the status text and buttons as they
                // were.
                if (jsonObj.Count >= 1)
                {
                    int NewClientRevision = (int)JObject.FromObject(jsonObj[0]).GetValue("Version");
                    // Example: installed 8 with server 7 gives a version error; 7 with 7 is up to
                    // date; 5 with 7 records 7 and starts the update.
                    if (Current_Client_Revision > NewClientRevision)
                    {
                        lblStatus.Visible = true;
                        lblStatus.Text = "Version Error. Run Full Check.";
                        Client_Update_OK();
                    }
                    else if (Current_Client_Revision == NewClientRevision)
                    {
                        lblStatus.Visible = true;
                        lblStatus.Text = "Client Upto Date!";
                        Client_Update_OK();
                    }
                    else
                    {
                        Client_Latest_Revision = NewClientRevision;
                        // A reply with only one item makes this index throw, which lands in the
                        // catch below.
                        var FileList = (JArray)jsonObj[1];
                        Start_Update(ref FileList);
                    }
                }
            }
            catch (Exception)
            {
                // Any parse error, missing field or exception from Start_Update ends in the
                // finished state with a failure message, so Start still becomes usable.
                lblStatus.Visible = true;
                lblStatus.Text = "Failed to check for Updates!";
                Client_Update_OK();
            }
        }

        private void Pict_Close_MouseDown(object sender, MouseEventArgs e)
        {
            Pict_Close.Image = Pict_Close_Click.Image;
        }

        private void Pict_Close_MouseEnter(object sender, EventArgs e)
        {
            Pict_Close.Image = Pict_Close_Down.Image;
        }

        private void Pict_Close_MouseLeave(object sender, EventArgs e)
        {
            Pict_Close.Image = Pict_Close_Normal.Image;
        }

        private void Pict_Close_Click_1(object sender, EventArgs e)
        {
            // Closing goes through form_Unload, which removes the staging folder before ending the
            // process.
            form_Unload();
        }

        private void Pict_Close_MouseUp(object sender, MouseEventArgs e)
        {
            Pict_Close.Image = Pict_Close_Down.Image;
        }

        private void Pict_Start_MouseDown(object sender, MouseEventArgs e)
        {
            if (!Start_IsDisabled)
            {
                Pict_Start.Image = Pict_Start_Click.Image;
            }
        }

        private void Pict_Start_MouseEnter(object sender, EventArgs e)
        {
            if (!Start_IsDisabled)
            {
                Pict_Start.Image = Pict_Start_Down.Image;
            }
        }

        private void Pict_Start_MouseLeave(object sender, EventArgs e)
        {
            if (!Start_IsDisabled)
            {
                Pict_Start.Image = Pict_Start_Original.Image;
            }
        }

        /// <summary>
        /// Launches the client executable from the install folder with two arguments: a fixed
        /// number and the value MD5CalcFile32 returns for that executable. It then closes the
        /// updater.
        /// </summary>
        private void Pict_Start_Click_1(object sender, EventArgs e)
        {
            if (!Start_IsDisabled)
            {
                try
                {
                    string appPath = Application.StartupPath + @"\" + "A3Client.exe";
                    var psInfo = new System.Diagnostics.ProcessStartInfo();
                    var md5hash = new MD5();
                    psInfo.FileName = appPath;
                    psInfo.Arguments = "2679598605" + " " + Conversions.ToString(md5hash.MD5CalcFile32(appPath));
                    System.Diagnostics.Process.Start(psInfo);
                    form_Unload();
                }
                catch (Exception)
                {
                    // Any failure, including a missing executable, shows this message and still
                    // closes the updater.
                    MsgBox("Unable to Find A3Client.exe", MsgBoxStyle.Exclamation);
                    form_Unload();
                }
            }
        }

        private void Pict_Start_MouseUp(object sender, MouseEventArgs e)
        {
            if (!Start_IsDisabled)
            {
                Pict_Start.Image = Pict_Start_Down.Image;
            }
        }

        /// <summary>
        /// When a downloader exists, Stop_Download is called and cancellation is left to its
        /// stopped handler, which is wired to ProcessDownloadCancel. With no downloader, the cancel
        /// runs here directly.
        /// </summary>
        private void Pict_Cancel_Click_1(object sender, EventArgs e)
        {
            if (!Cancel_IsDisabled)
            {
                bool DownloadWasRunning = false;
                if (FileDownloader is object)
                {
                    FileDownloader.Stop_Download();
                    DownloadWasRunning = true;
                }

                if (FileDownloader_Main is object)
                {
                    FileDownloader_Main.Stop_Download();
                    DownloadWasRunning = true;
                }

                if (!DownloadWasRunning)
                {
                    ProcessDownloadCancel();
                }
            }
        }

        /// <summary>
        /// Releases both downloaders, which unhooks their events, deletes the staging folder with
        /// its contents, and then ends the process.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        private void form_Unload()
        {
            try
            {
                objIniFile = null;
                FileDownloader = null;
                FileDownloader_Main = null;
                if (Directory.Exists(WindowsTemp + "GarleNixUpdater"))
                {
                    Directory.Delete(WindowsTemp + "GarleNixUpdater", true);
                }

                // Kill ends the process, so EndApp after it is reached only if Kill returns. The
                // catch ends the app when the cleanup throws.
                System.Diagnostics.Process.GetCurrentProcess().Kill();
                Microsoft.VisualBasic.CompilerServices.ProjectData.EndApp();
            }
            catch (Exception)
            {
                Microsoft.VisualBasic.CompilerServices.ProjectData.EndApp();
            }
        }

        private void Pict_Cancel_MouseDown(object sender, MouseEventArgs e)
        {
            if (!Cancel_IsDisabled)
            {
                Pict_Cancel.Image = Pict_Cancel_Click.Image;
            }
        }

        private void Pict_Cancel_MouseEnter(object sender, EventArgs e)
        {
            if (!Cancel_IsDisabled)
            {
                Pict_Cancel.Image = Pict_Cancel_Down.Image;
            }
        }

        private void Pict_Cancel_MouseLeave(object sender, EventArgs e)
        {
            if (!Cancel_IsDisabled)
            {
                Pict_Cancel.Image = Pict_Cancel_Original.Image;
            }
        }

        private void Pict_Cancel_MouseUp(object sender, MouseEventArgs e)
        {
            if (!Cancel_IsDisabled)
            {
                Pict_Cancel.Image = Pict_Cancel_Down.Image;
            }
        }

        private void Pict_FullCheck_MouseDown(object sender, MouseEventArgs e)
        {
            if (FullCheck_IsEnabled)
            {
                Pict_FullCheck.Image = Pict_FullCheck_Click.Image;
            }
        }

        private void Pict_FullCheck_MouseEnter(object sender, EventArgs e)
        {
            if (FullCheck_IsEnabled)
            {
                Pict_FullCheck.Image = Pict_FullCheck_Down.Image;
            }
        }

        private void Pict_FullCheck_MouseLeave(object sender, EventArgs e)
        {
            if (FullCheck_IsEnabled)
            {
                Pict_FullCheck.Image = Pict_FullCheck_Original.Image;
            }
        }

        private void Pict_FullCheck_MouseUp(object sender, MouseEventArgs e)
        {
            if (FullCheck_IsEnabled)
            {
                Pict_FullCheck.Image = Pict_FullCheck_Down.Image;
            }
        }

        /// <summary>
        /// Set after the first DocumentCompleted, so the automatic update-list request is made only
        /// once per form.
        /// </summary>
        private bool WebBrowserNavComplete;

        /// <summary>
        /// Starts a full re-check. The revision is treated as 0, so the server returns every file,
        /// and Get_Files then hashes each one against the install.
        /// </summary>
        private void Pict_FullCheck_Click_1(object sender, EventArgs e)
        {
            if (FullCheck_IsEnabled)
            {
                lblStatusDownload.Text = "";
                lblStatus.Visible = true;
                lblStatus.Text = "Getting Update Information";
                // Deletes two fixed files in Data before the check, so Get_Files finds them
                // missing and downloads them if they are in the list.
                string[] FullCheckCleanupList = { @"\Data\000.cef", @"\Data\001.cef" };
                for (int i = 0; i < FullCheckCleanupList.Length; i++)
                {
                    if (File.Exists(Application.StartupPath + FullCheckCleanupList[i]))
                    {
                        File.Delete(Application.StartupPath + FullCheckCleanupList[i]);
                    }
                }

                Current_Client_Revision = 0;
                // Step goes back to 0, so the list reply is handled even after an earlier cancel
                // set it to 99.
                Updater_Step = 0;
                if (FileDownloader is object)
                {
                    FileDownloader.Stop_Download();
                    // Setting each stopped downloader to null unhooks its handlers from this form
                    // before the new request starts.
                    FileDownloader = null;
                }

                if (FileDownloader_Main is object)
                {
                    FileDownloader_Main.Stop_Download();
                    FileDownloader_Main = null;
                }

                // IsFullCheckMode makes Start_Update copy entries into FilesFullCheck, and stops
                // DocumentCompleted from issuing a second request.
                IsFullCheckMode = true;
                Start_IsDisabled = true;
                Pict_Start.Image = Pict_Start_Disabled.Image;
                Progress_File.Value = 0;
                Progress_Total.Value = 0;
                Files.Clear();
                FileDownloader = new A3FileDownloader();
                FileDownloader.DownloadStringWithProgress(UpdateServer + "/client/updater/get-updates?ver=0");
                FullCheck_IsEnabled = false;
                Pict_FullCheck.Image = Pict_FullCheck_Disabled.Image;
                // Re-enabling Cancel also lets Get_Files, ProcessNextDownload and the download
                // handlers proceed, since they all stop while Cancel_IsDisabled is true.
                Cancel_IsDisabled = false;
                Pict_Cancel.Image = Pict_Cancel_Original.Image;
            }
        }

        private void Pict_Settings_Click_1(object sender, EventArgs e)
        {
            // Shows the settings form through the project's default-instance forms collection.
            My.MyProject.Forms.frmSettings.Show();
        }

        private void Pict_Settings_MouseDown(object sender, MouseEventArgs e)
        {
            Pict_Settings.Image = Pict_Settings_Click.Image;
        }

        private void Pict_Settings_MouseEnter(object sender, EventArgs e)
        {
            Pict_Settings.Image = Pict_Settings_Down.Image;
        }

        private void Pict_Settings_MouseLeave(object sender, EventArgs e)
        {
            Pict_Settings.Image = Pict_Settings_Original.Image;
        }

        private void Pict_Settings_MouseUp(object sender, MouseEventArgs e)
        {
            // Unlike the other buttons, MouseUp here restores the normal image rather than the
            // hover image.
            Pict_Settings.Image = Pict_Settings_Original.Image;
        }

        /// <summary>
        /// The list download has finished. The downloader is released, and the reply is parsed only
        /// while Updater_Step is 0, so a reply arriving after a cancel is ignored.
        /// </summary>
        private void FileDownloader_FileDownloadCompleteEventHandler(string Result)
        {
            FileDownloader = null;
            if (Updater_Step == 0)
            {
                Check_New_Version(ref Result);
            }
        }

        private void FileDownloader_FileDownloadErrorEventHandler(string ErrDescription)
        {
            RaiseDownloadError(ErrDescription);
        }

        /// <summary>
        /// Shows the error with a hint about the connection, then resets the form through
        /// ProcessDownloadCancel.
        /// </summary>
        private void RaiseDownloadError(string ErrDescription)
        {
            MsgBox(ErrDescription + "\r\n\r\n" + "Please check your internet connection. If problem presists, Please Send a mail to support@gameportal.example", MsgBoxStyle.Critical);
            ProcessDownloadCancel();
        }

        /// <summary>
        /// Resets the form to an idle, cancelled state from any thread: Start and Full Check
        /// enabled, Cancel disabled, queue and progress cleared, downloaders released.
        /// </summary>
        private void ProcessDownloadCancel()
        {
            if (InvokeRequired)
            {
                this.Invoke(new MethodInvoker(ProcessDownloadCancel));
                return;
            }

            lblStatusDownload.Text = "";
            lblStatus.Visible = true;
            lblStatus.Text = "Client Update has been Cancelled";
            tmrDownloadSpeed.Enabled = false;
            lblStatusSize.Text = "";
            Start_IsDisabled = false;
            Pict_Start.Image = Pict_Start_Original.Image;
            Cancel_IsDisabled = true;
            Pict_Cancel.Image = Pict_Cancel_Disable.Image;
            // Step 99 stops a later page load or list reply from starting a new run.
            Updater_Step = 99;
            Progress_File.Value = 0;
            Progress_Total.Value = 0;
            Files.Clear();
            FullCheck_IsEnabled = true;
            IsFullCheckMode = false;
            Pict_FullCheck.Image = Pict_FullCheck_Original.Image;
            objIniFile = null;
            FileDownloader = null;
            FileDownloader_Main = null;
            // The staging folder is emptied by deleting and recreating it with its Data subfolder,
            // so partial downloads do not carry into the next run.
            Directory.Delete(WindowsTemp + "GarleNixUpdater", true);
            Directory.CreateDirectory(WindowsTemp + "GarleNixUpdater");
            Directory.CreateDirectory(WindowsTemp + @"GarleNixUpdater\Data");
        }

        private void FileDownloader_FileDownloadStoppedEventHandler()
        {
            ProcessDownloadCancel();
        }

        /// <summary>
        /// Progress is forwarded only when the event is raised off the UI thread. Invoke blocks the
        /// downloader's thread until the bar and label are updated.
        /// </summary>
        private void FileDownloader_Main_AmountDownloadedChangedEventHandler(long iNewProgress)
        {
            if (InvokeRequired)
            {
                this.Invoke(new SetProgressUpdateInvoker(Update_MainDownloaderGUI), new object[] { iNewProgress });
            }
        }

        /// <summary>
        /// TimerDownloadSpeed is the number of bytes gained over the last one-second tick.
        /// PreviousDownloadSize is the file bar value at that tick.
        /// </summary>
        private long TimerDownloadSpeed, PreviousDownloadSize;

        private delegate void SetProgressUpdateInvoker(long iNewProgress);

        private void Update_MainDownloaderGUI(long iNewProgress)
        {
            Progress_File.Value = Conversions.ToInteger(iNewProgress);
            // Builds "done / size [ speed\s ]". The Replace removes the bracket when the speed
            // text is exactly " [ 0 B\s ]".
            lblStatusSize.Text = A3FileDownloader.FormatFileSize(iNewProgress) + " / " + A3FileDownloader.FormatFileSize(Progress_File.Maximum) + Strings.Replace(" [ " + A3FileDownloader.FormatFileSize(TimerDownloadSpeed) + @"\s ]", @" [ 0 B\s ]", "", Compare: Microsoft.VisualBasic.CompareMethod.Binary);
        }

        private string WindowsTemp;
        /// <summary>
        /// Lets unZIP be started with BeginInvoke on a thread-pool thread.
        /// </summary>
        public delegate void unZIPDelegate(string inputZip, string outputFolder);

        /// <summary>
        /// ProcessNextDownload is still called after a failed extract. By then UnZipFailed has
        /// cancelled and set Cancel_IsDisabled, so that call only removes the entry and returns.
        /// </summary>
        private void unZIP(string inputZip, string outputFolder)
        {
            // Runs on a pool thread, so a long extract does not freeze the window.
            if (!ZipExtract.Extract(inputZip, outputFolder, ref errorMessage, false))
            {
                UnZipFailed();
            }

            ProcessNextDownload();
        }

        /// <summary>
        /// Marshals to the UI thread, reports the failing entry with the extractor's message, then
        /// cancels the run.
        /// </summary>
        private void UnZipFailed()
        {
            if (InvokeRequired)
            {
                this.Invoke(new MethodInvoker(UnZipFailed));
                return;
            }

            MsgBox("File:" + UpdatingFile.Filename + " Patching has failed." + "\r\n\r\n" + errorMessage + "\r\n\r\n" + "If the client is running, please close it before updating.", MsgBoxStyle.Critical);
            ProcessDownloadCancel();
        }

        /// <summary>
        /// Runs on the UI thread once the size is known. It sizes the file bar in bytes, a value
        /// that must fit in an int, resets the speed counters, and restarts the timer.
        /// </summary>
        private void Update_MainDownloaderGUIInit(long iFileSize)
        {
            Progress_File.Value = 0;
            Progress_File.Maximum = Conversions.ToInteger(iFileSize);
            DownloadStartTime = DateAndTime.Now;
            PreviousDownloadSize = 0L;
            TimerDownloadSpeed = 0L;
            tmrDownloadSpeed.Enabled = true;
        }

        private System.DateTime DownloadStartTime;

        /// <summary>
        /// Checks the staged archive's MD5 against DownloadChecksum before extracting. A mismatch
        /// shows an error and cancels the run.
        /// </summary>
        private void FileDownloader_Main_FileDownloadCompleteEventHandler()
        {
            if (!Cancel_IsDisabled)
            {
                var MD5Checksum = new MD5();
                var unZipInvoker = new unZIPDelegate(unZIP);
                if (MD5Checksum.MD5CalcFile(WindowsTemp + @"GarleNixUpdater\" + UpdatingFile.GetFilenameWithPath()) == UpdatingFile.DownloadChecksum)
                {
                    GUIUpdateDelegate.BeginInvoke("Patching File - " + UpdatingFile.Filename, null, null);
                    // Entries of other types extract into the install folder; DATAFILE entries
                    // extract into its Data folder.
                    string ExtractFolder = @"\";
                    if (UpdatingFile.FileType == FileType.DATAFILE)
                    {
                        ExtractFolder = @"\Data\";
                    }

                    // Extraction runs on another pool thread. unZIP then calls ProcessNextDownload
                    // itself to continue the queue.
                    unZipInvoker.BeginInvoke(WindowsTemp + @"GarleNixUpdater\" + UpdatingFile.GetFilenameWithPath(), Application.StartupPath + ExtractFolder, null, null);
                }
                else
                {
                    MsgBox("Updater Has Failed.\r\n\r\nFile:" + UpdatingFile.Filename + " Checksum Checking has Failed." + "\r\n" + "Please try to redownload the Updates. If problem presists, Please Send a mail to support@gameportal.example", MsgBoxStyle.Critical);
                    ProcessDownloadCancel();
                }
            }
        }

        private delegate void UIElementUpdateInvoker(string statusText);

        private UIElementUpdateInvoker GUIUpdateDelegate;

        /// <summary>
        /// Reached through BeginInvoke from workers, then Invoke hops to the UI thread. Once the
        /// run has stopped, it leaves the labels alone, so a late message cannot overwrite the
        /// cancel text.
        /// </summary>
        private void UpdateUIElements(string statusText)
        {
            if (InvokeRequired)
            {
                this.Invoke(new UIElementUpdateInvoker(UpdateUIElements), new object[] { statusText });
                return;
            }

            if (!Cancel_IsDisabled)
            {
                lblStatus.Text = "";
                lblStatus.Visible = false;
                lblStatusDownload.Text = statusText;
            }
        }

        private void FileDownloader_Main_FileDownloadErrorEventHandler(string ErrDescription)
        {
            RaiseDownloadError(ErrDescription);
        }

        private delegate void SetProgressUpdateInitInvoker(long iFileSize);

        /// <summary>
        /// Like the progress handler, this acts only when the event arrives off the UI thread, and
        /// marshals the file size to Update_MainDownloaderGUIInit.
        /// </summary>
        private void FileDownloader_Main_FileDownloadSizeObtainedEventHandler(long iFileSize)
        {
            if (InvokeRequired)
            {
                this.Invoke(new SetProgressUpdateInitInvoker(Update_MainDownloaderGUIInit), new object[] { iFileSize });
            }
        }

        private void FileDownloader_Main_FileDownloadStoppedEventHandler()
        {
            ProcessDownloadCancel();
        }

        /// <summary>
        /// Example: the bar at 300000 and then 500000 one tick later gives 200000 bytes per second.
        /// The first tick after Init measures from 0. When the value has not changed, the previous
        /// speed is kept.
        /// </summary>
        private void tmrDownloadSpeed_Tick(object sender, EventArgs e)
        {
            if (Progress_File.Value != PreviousDownloadSize)
            {
                TimerDownloadSpeed = checked(Progress_File.Value - PreviousDownloadSize);
                PreviousDownloadSize = Progress_File.Value;
            }
        }

        /// <summary>
        /// Any navigation whose URL lacks the app version string is cancelled in the embedded
        /// browser, and http or https ones are opened with the system's default handler instead.
        /// </summary>
        private void WebBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (!e.Url.ToString().Contains(My.MyProject.Application.Info.Version.ToString()))
            {
                if (e.Url.Scheme == Uri.UriSchemeHttp || e.Url.Scheme == Uri.UriSchemeHttps)
                {
                    System.Diagnostics.Process.Start(e.Url.ToString());
                }

                e.Cancel = true;
            }

            // A URL carrying referrer=updater cancels any run and closes the updater, whichever
            // branch above was taken.
            if (e.Url.ToString().Contains("referrer=updater"))
            {
                ProcessDownloadCancel();
                form_Unload();
            }
        }
    }
}
