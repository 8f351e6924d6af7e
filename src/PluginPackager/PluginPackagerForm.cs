/*
 * Builds a distributable package from a plugin folder through a Windows Forms window. Browsing to
 * a plugin folder loads the first matching plugin file, either as a script or in a sandbox. It
 * fills the editable metadata fields and saves the plugin image into a fresh temporary working
 * folder. Packaging validates those fields and writes an XML manifest and the image into the
 * working folder. It then zips that content together with the plugin folder and writes the output
 * file as 512 zero bytes followed by the archive. The temporary folder is deleted on each new load
 * and when the form closes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Windows.Forms;
using MediaMallTechnologies.PlayOn.Plugin;
using ScriptPlugins;
using PluginServiceLocatorsB;
using PluginServiceLocators;
using PluginHosting;
using BackgroundLoading;
using Sandbox;

namespace PluginPackager
{
    public class PluginPackagerForm : Form
    {
        private System.ComponentModel.IContainer components;
        private Button browsePluginButton;
        private Label instructionsLabel;
        private TextBox nameTextBox;
        private Label nameLabel;
        private Label versionLabel;
        private TextBox versionTextBox;
        private Label descriptionLabel;
        private TextBox descriptionTextBox;
        private Label imageLabel;
        private TextBox imagePathTextBox;
        private Button browseImageButton;
        private Label linkLabel;
        private TextBox linkTextBox;
        private CheckBox optionCheckBox;
        private PictureBox imagePictureBox;
        private GroupBox pluginInfoGroupBox;
        private TextBox pluginFolderTextBox;
        private TextBox logTextBox;
        private GroupBox logGroupBox;
        private Button browseOutputButton;
        private Label outputFolderLabel;
        private TextBox outputFolderTextBox;
        private Label pluginFolderLabel;
        private Button packageButton;
        private GroupBox packageGroupBox;
        private Button helpButton;
        /// <summary>
        /// Every box here must be non-empty before the Package button enables; see
        /// RequiredTextChanged.
        /// </summary>
        private List<TextBox> requiredTextBoxes;
        /// <summary>
        /// These controls start disabled and are switched on together once a plugin file has
        /// loaded, so metadata can only be edited after a load.
        /// </summary>
        private List<Control> editableControls;
        /// <summary>
        /// Working folder for the current load. It stays null until a plugin loads, and CleanupTemp
        /// does nothing while it is null or empty.
        /// </summary>
        private string tempDirectory;

        [System.Runtime.CompilerServices.MethodImplAttribute(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PluginPackagerForm()
        {
            // Both lists are created before InitializeComponent because the designer code wires
            // TextChanged to RequiredTextChanged, which walks requiredTextBoxes.
            requiredTextBoxes = new List<TextBox>();
            editableControls = new List<Control>();
            InitializeComponent();
            // The list is filled only after InitializeComponent, because before that call the
            // control fields are still null.
            requiredTextBoxes.AddRange(new TextBox[] { nameTextBox, versionTextBox, descriptionTextBox, imagePathTextBox,
                linkTextBox, pluginFolderTextBox, outputFolderTextBox });
            editableControls.AddRange(new Control[] { nameTextBox, versionTextBox, descriptionTextBox, imagePathTextBox,
                browseImageButton, linkTextBox, optionCheckBox });
        }
        [System.Runtime.CompilerServices.MethodImplAttribute(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released on an explicit dispose; finalizer-path calls
            // skip straight to the base class.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(
                    typeof(PluginPackagerForm));
            browsePluginButton = new System.Windows.Forms.Button();
            instructionsLabel = new System.Windows.Forms.Label();
            nameTextBox = new System.Windows.Forms.TextBox();
            nameLabel = new System.Windows.Forms.Label();
            versionLabel = new System.Windows.Forms.Label();
            versionTextBox = new System.Windows.Forms.TextBox();
            descriptionLabel = new System.Windows.Forms.Label();
            descriptionTextBox = new System.Windows.Forms.TextBox();
            imageLabel = new System.Windows.Forms.Label();
            imagePathTextBox = new System.Windows.Forms.TextBox();
            browseImageButton = new System.Windows.Forms.Button();
            linkLabel = new System.Windows.Forms.Label();
            linkTextBox = new System.Windows.Forms.TextBox();
            optionCheckBox = new System.Windows.Forms.CheckBox();
            imagePictureBox = new System.Windows.Forms.PictureBox();
            pluginInfoGroupBox = new System.Windows.Forms.GroupBox();
            pluginFolderTextBox = new System.Windows.Forms.TextBox();
            logTextBox = new System.Windows.Forms.TextBox();
            logGroupBox = new System.Windows.Forms.GroupBox();
            browseOutputButton = new System.Windows.Forms.Button();
            outputFolderLabel = new System.Windows.Forms.Label();
            outputFolderTextBox = new System.Windows.Forms.TextBox();
            pluginFolderLabel = new System.Windows.Forms.Label();
            packageButton = new System.Windows.Forms.Button();
            packageGroupBox = new System.Windows.Forms.GroupBox();
            helpButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)imagePictureBox)
                .BeginInit();
            pluginInfoGroupBox.SuspendLayout();
            logGroupBox.SuspendLayout();
            packageGroupBox.SuspendLayout();
            this.SuspendLayout();
            browsePluginButton.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            browsePluginButton.Location = new System.Drawing.Point(317, 68);
            browsePluginButton.Name = ResourceStrings.StringLookup.GetString2(20122);
            browsePluginButton.Size = new System.Drawing.Size(69, 21);
            browsePluginButton.TabIndex = 8;
            browsePluginButton.Text = ResourceStrings.StringLookup.GetString2(20162);
            browsePluginButton.UseVisualStyleBackColor = true;
            browsePluginButton.Click += BrowsePluginClick;
            instructionsLabel.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            instructionsLabel.Location = new System.Drawing.Point(12, 27);
            instructionsLabel.Name = ResourceStrings.StringLookup.GetString2(20184);
            instructionsLabel.Size = new System.Drawing.Size(374, 32);
            instructionsLabel.TabIndex = 11;
            instructionsLabel.Text = ResourceStrings.StringLookup.GetString2(20200);
            nameTextBox.Enabled = false;
            nameTextBox.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            nameTextBox.Location = new System.Drawing.Point(118, 27);
            nameTextBox.Name = ResourceStrings.StringLookup.GetString2(20450);
            nameTextBox.Size = new System.Drawing.Size(176, 21);
            nameTextBox.TabIndex = 0;
            nameTextBox.TextChanged += RequiredTextChanged;
            nameLabel.AutoSize = true;
            nameLabel.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            nameLabel.Location = new System.Drawing.Point(21, 30);
            nameLabel.Name = ResourceStrings.StringLookup.GetString2(20490);
            nameLabel.Size = new System.Drawing.Size(91, 13);
            nameLabel.TabIndex = 13;
            nameLabel.Text = ResourceStrings.StringLookup.GetString2(20506);
            nameLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            versionLabel.AutoSize = true;
            versionLabel.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            versionLabel.Location = new System.Drawing.Point(62, 83);
            versionLabel.Name = ResourceStrings.StringLookup.GetString2(20534);
            versionLabel.Size = new System.Drawing.Size(50, 13);
            versionLabel.TabIndex = 15;
            versionLabel.Text = ResourceStrings.StringLookup.GetString2(6438);
            versionLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            versionTextBox.Enabled = false;
            versionTextBox.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            versionTextBox.Location = new System.Drawing.Point(118, 81);
            versionTextBox.Name = ResourceStrings.StringLookup.GetString2(20550);
            versionTextBox.Size = new System.Drawing.Size(176, 21);
            versionTextBox.TabIndex = 2;
            versionTextBox.Text = ResourceStrings.StringLookup.GetString2(20582);
            versionTextBox.TextChanged += RequiredTextChanged;
            descriptionLabel.AutoSize = true;
            descriptionLabel.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            descriptionLabel.Location = new System.Drawing.Point(41, 160);
            descriptionLabel.Name = ResourceStrings.StringLookup.GetString2(20592);
            descriptionLabel.Size = new System.Drawing.Size(71, 13);
            descriptionLabel.TabIndex = 17;
            descriptionLabel.Text = ResourceStrings.StringLookup.GetString2(14740);
            descriptionLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            descriptionTextBox.Anchor = (((System.Windows.Forms.AnchorStyles.Top
                                | System.Windows.Forms.AnchorStyles.Bottom)
                                | System.Windows.Forms.AnchorStyles.Left)
                                | System.Windows.Forms.AnchorStyles.Right);
            descriptionTextBox.Enabled = false;
            descriptionTextBox.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            descriptionTextBox.Location = new System.Drawing.Point(118, 157);
            descriptionTextBox.Multiline = true;
            descriptionTextBox.Name = ResourceStrings.StringLookup.GetString2(20608);
            descriptionTextBox.Size = new System.Drawing.Size(274, 233);
            descriptionTextBox.TabIndex = 6;
            descriptionTextBox.TextChanged += RequiredTextChanged;
            imageLabel.AutoSize = true;
            imageLabel.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            imageLabel.Location = new System.Drawing.Point(78, 133);
            imageLabel.Name = ResourceStrings.StringLookup.GetString2(20648);
            imageLabel.Size = new System.Drawing.Size(34, 13);
            imageLabel.TabIndex = 19;
            imageLabel.Text = ResourceStrings.StringLookup.GetString2(20664);
            imageLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            imagePathTextBox.Enabled = false;
            imagePathTextBox.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            imagePathTextBox.Location = new System.Drawing.Point(118, 130);
            imagePathTextBox.Name = ResourceStrings.StringLookup.GetString2(20676);
            imagePathTextBox.Size = new System.Drawing.Size(199, 21);
            imagePathTextBox.TabIndex = 3;
            imagePathTextBox.TextChanged += RequiredTextChanged;
            browseImageButton.Enabled = false;
            browseImageButton.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            browseImageButton.Location = new System.Drawing.Point(323, 129);
            browseImageButton.Name = ResourceStrings.StringLookup.GetString2(20702);
            browseImageButton.Size = new System.Drawing.Size(69, 21);
            browseImageButton.TabIndex = 4;
            browseImageButton.Text = ResourceStrings.StringLookup.GetString2(20162);
            browseImageButton.UseVisualStyleBackColor = true;
            browseImageButton.Click += BrowseImageClick;
            linkLabel.AutoSize = true;
            linkLabel.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            linkLabel.Location = new System.Drawing.Point(9, 57);
            linkLabel.Name = ResourceStrings.StringLookup.GetString2(20738);
            linkLabel.Size = new System.Drawing.Size(103, 13);
            linkLabel.TabIndex = 24;
            linkLabel.Text = ResourceStrings.StringLookup.GetString2(20754);
            linkLabel.TextAlign = System.Drawing.ContentAlignment.TopRight;
            linkTextBox.Enabled = false;
            linkTextBox.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            linkTextBox.Location = new System.Drawing.Point(118, 54);
            linkTextBox.Name = ResourceStrings.StringLookup.GetString2(20788);
            linkTextBox.Size = new System.Drawing.Size(176, 21);
            linkTextBox.TabIndex = 1;
            linkTextBox.Text = ResourceStrings.StringLookup.GetString2(540);
            linkTextBox.TextChanged += RequiredTextChanged;
            optionCheckBox.AutoSize = true;
            optionCheckBox.Enabled = false;
            optionCheckBox.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            optionCheckBox.Location = new System.Drawing.Point(118, 107);
            optionCheckBox.Name = ResourceStrings.StringLookup.GetString2(20834);
            optionCheckBox.Size = new System.Drawing.Size(176, 17);
            optionCheckBox.TabIndex = 25;
            optionCheckBox.Text = ResourceStrings.StringLookup.GetString2(20884);
            optionCheckBox.UseVisualStyleBackColor = true;
            imagePictureBox.BorderStyle =
                System.Windows.Forms.BorderStyle.FixedSingle;
            imagePictureBox.Location = new System.Drawing.Point(300, 27);
            imagePictureBox.Name = ResourceStrings.StringLookup.GetString2(20934);
            imagePictureBox.Size = new System.Drawing.Size(90, 90);
            imagePictureBox.SizeMode =
                System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            imagePictureBox.TabIndex = 26;
            imagePictureBox.TabStop = false;
            pluginInfoGroupBox.Controls.Add(imagePictureBox);
            pluginInfoGroupBox.Controls.Add(nameLabel);
            pluginInfoGroupBox.Controls.Add(optionCheckBox);
            pluginInfoGroupBox.Controls.Add(nameTextBox);
            pluginInfoGroupBox.Controls.Add(linkLabel);
            pluginInfoGroupBox.Controls.Add(versionTextBox);
            pluginInfoGroupBox.Controls.Add(linkTextBox);
            pluginInfoGroupBox.Controls.Add(versionLabel);
            pluginInfoGroupBox.Controls.Add(descriptionTextBox);
            pluginInfoGroupBox.Controls.Add(descriptionLabel);
            pluginInfoGroupBox.Controls.Add(browseImageButton);
            pluginInfoGroupBox.Controls.Add(imagePathTextBox);
            pluginInfoGroupBox.Controls.Add(imageLabel);
            pluginInfoGroupBox.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            pluginInfoGroupBox.Location = new System.Drawing.Point(423, 12);
            pluginInfoGroupBox.Name = ResourceStrings.StringLookup.GetString2(20966);
            pluginInfoGroupBox.Size = new System.Drawing.Size(404, 403);
            pluginInfoGroupBox.TabIndex = 27;
            pluginInfoGroupBox.TabStop = false;
            pluginInfoGroupBox.Text = ResourceStrings.StringLookup.GetString2(20988);
            pluginFolderTextBox.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            pluginFolderTextBox.Location = new System.Drawing.Point(78, 69);
            pluginFolderTextBox.Name = ResourceStrings.StringLookup.GetString2(21024);
            pluginFolderTextBox.Size = new System.Drawing.Size(233, 21);
            pluginFolderTextBox.TabIndex = 7;
            pluginFolderTextBox.TextChanged += RequiredTextChanged;
            logTextBox.Anchor = (((System.Windows.Forms.AnchorStyles.Top
                                | System.Windows.Forms.AnchorStyles.Bottom)
                                | System.Windows.Forms.AnchorStyles.Left)
                                | System.Windows.Forms.AnchorStyles.Right);
            logTextBox.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            logTextBox.Location = new System.Drawing.Point(17, 20);
            logTextBox.Multiline = true;
            logTextBox.Name = ResourceStrings.StringLookup.GetString2(21060);
            logTextBox.ReadOnly = true;
            logTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            logTextBox.Size = new System.Drawing.Size(371, 199);
            logTextBox.TabIndex = 12;
            logGroupBox.Controls.Add(logTextBox);
            logGroupBox.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            logGroupBox.Location = new System.Drawing.Point(12, 177);
            logGroupBox.Name = ResourceStrings.StringLookup.GetString2(21090);
            logGroupBox.Size = new System.Drawing.Size(405, 238);
            logGroupBox.TabIndex = 30;
            logGroupBox.TabStop = false;
            logGroupBox.Text = ResourceStrings.StringLookup.GetString2(21112);
            browseOutputButton.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            browseOutputButton.Location = new System.Drawing.Point(317, 96);
            browseOutputButton.Name = ResourceStrings.StringLookup.GetString2(21128);
            browseOutputButton.Size = new System.Drawing.Size(69, 21);
            browseOutputButton.TabIndex = 10;
            browseOutputButton.Text = ResourceStrings.StringLookup.GetString2(20162);
            browseOutputButton.UseVisualStyleBackColor = true;
            browseOutputButton.Click += BrowseOutputClick;
            outputFolderLabel.AutoSize = true;
            outputFolderLabel.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            outputFolderLabel.Location = new System.Drawing.Point(21, 99);
            outputFolderLabel.Name = ResourceStrings.StringLookup.GetString2(21178);
            outputFolderLabel.Size = new System.Drawing.Size(51, 13);
            outputFolderLabel.TabIndex = 32;
            outputFolderLabel.Text = ResourceStrings.StringLookup.GetString2(21194);
            outputFolderTextBox.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            outputFolderTextBox.Location = new System.Drawing.Point(78, 96);
            outputFolderTextBox.Name = ResourceStrings.StringLookup.GetString2(21212);
            outputFolderTextBox.Size = new System.Drawing.Size(233, 21);
            outputFolderTextBox.TabIndex = 9;
            outputFolderTextBox.TextChanged += RequiredTextChanged;
            pluginFolderLabel.AutoSize = true;
            pluginFolderLabel.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            pluginFolderLabel.Location = new System.Drawing.Point(10, 72);
            pluginFolderLabel.Name = ResourceStrings.StringLookup.GetString2(21254);
            pluginFolderLabel.Size = new System.Drawing.Size(62, 13);
            pluginFolderLabel.TabIndex = 34;
            pluginFolderLabel.Text = ResourceStrings.StringLookup.GetString2(21270);
            packageButton.Enabled = false;
            packageButton.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            packageButton.Location = new System.Drawing.Point(78, 124);
            packageButton.Name = ResourceStrings.StringLookup.GetString2(21294);
            packageButton.Size = new System.Drawing.Size(69, 21);
            packageButton.TabIndex = 11;
            packageButton.Text = ResourceStrings.StringLookup.GetString2(21326);
            packageButton.UseVisualStyleBackColor = true;
            packageButton.Click += PackageClick;
            packageGroupBox.Controls.Add(helpButton);
            packageGroupBox.Controls.Add(packageButton);
            packageGroupBox.Controls.Add(browsePluginButton);
            packageGroupBox.Controls.Add(pluginFolderLabel);
            packageGroupBox.Controls.Add(instructionsLabel);
            packageGroupBox.Controls.Add(outputFolderTextBox);
            packageGroupBox.Controls.Add(pluginFolderTextBox);
            packageGroupBox.Controls.Add(outputFolderLabel);
            packageGroupBox.Controls.Add(browseOutputButton);
            packageGroupBox.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            packageGroupBox.Location = new System.Drawing.Point(12, 12);
            packageGroupBox.Name = ResourceStrings.StringLookup.GetString2(21346);
            packageGroupBox.Size = new System.Drawing.Size(405, 159);
            packageGroupBox.TabIndex = 36;
            packageGroupBox.TabStop = false;
            packageGroupBox.Text = ResourceStrings.StringLookup.GetString2(21368);
            helpButton.Font = new System.Drawing.Font(
                ResourceStrings.StringLookup.GetString2(20104), 8.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            helpButton.Location = new System.Drawing.Point(153, 124);
            helpButton.Name = ResourceStrings.StringLookup.GetString2(21396);
            helpButton.Size = new System.Drawing.Size(46, 21);
            helpButton.TabIndex = 35;
            helpButton.Text = ResourceStrings.StringLookup.GetString2(21420);
            helpButton.UseVisualStyleBackColor = true;
            helpButton.Click += HelpClick;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(839, 427);
            this.Controls.Add(packageGroupBox);
            this.Controls.Add(pluginInfoGroupBox);
            this.Controls.Add(logGroupBox);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            Icon = (System.Drawing.Icon)resources.GetObject(
                ResourceStrings.StringLookup.GetString2(21432));
            MaximizeBox = false;
            this.Name = ResourceStrings.StringLookup.GetString2(21456);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = ResourceStrings.StringLookup.GetString2(21476);
            FormClosing += FormClosingHandler;
            ((System.ComponentModel.ISupportInitialize)imagePictureBox)
                .EndInit();
            pluginInfoGroupBox.ResumeLayout(false);
            pluginInfoGroupBox.PerformLayout();
            logGroupBox.ResumeLayout(false);
            logGroupBox.PerformLayout();
            packageGroupBox.ResumeLayout(false);
            packageGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Recomputes whether packaging is allowed on every edit of any required box. If
        /// linkTextBox is empty while the others are filled, the loop stops at that box and the
        /// button is disabled. The option checkbox plays no part in this check.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RequiredTextChanged(object sender, EventArgs e) {
            bool allFilled = true;
            foreach (TextBox textBox in requiredTextBoxes)
            {
                if (textBox.Text.Length == 0)
                {
                    allFilled = false;
                    break;
                }
            }

            packageButton.Enabled = allFilled;
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BrowseImageClick(object sender, EventArgs e) {
            try {
                // RestoreDirectory puts the process's current directory back after the dialog, so
                // later relative paths are not affected by where the user browsed.
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.InitialDirectory = Application.StartupPath;
                dialog.Filter = ResourceStrings.StringLookup.GetString2(21526);
                dialog.Multiselect = false;
                dialog.RestoreDirectory = true;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // The previous bitmap is disposed before replacement because Image.FromFile
                    // keeps its source file open until the image is disposed.
                    if (imagePictureBox.Image != null)
                        imagePictureBox.Image.Dispose();
                    imagePictureBox.Image = Image.FromFile(dialog.FileName);
                    imagePathTextBox.Text = dialog.FileName;
                }
            }
            catch (Exception ex) {
                // Any failure, such as an unreadable or non-image file, is logged with its message
                // and leaves the current image and path unchanged.
                AppendLog(ResourceStrings.StringLookup.GetString2(21576) + ex.Message);
            }
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BrowsePluginClick(object sender, EventArgs e) {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.SelectedPath = Application.StartupPath;
            // Cancelling the dialog leaves the previous folder, fields and working folder
            // untouched.
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            pluginFolderTextBox.Text = dialog.SelectedPath;
            // Only files directly in the chosen folder are scanned, because GetFiles without a
            // search option does not recurse.
            string[] files = Directory.GetFiles(pluginFolderTextBox.Text);
            for (int i = 0; i < files.Length; i++)
            {
                string file = files[i];
                // The extension is lower-cased so the comparisons below match regardless of
                // file-name case.
                string extension = Path.GetExtension(file).ToLower();
                // The second and third extensions are the ones LoadPluginInfo treats as scripts,
                // so a file with the first extension is loaded as a sandboxed assembly.
                if (extension == ResourceStrings.StringLookup.GetString2(21594) ||
                    extension == ResourceStrings.StringLookup.GetString2(1192) ||
                    extension == ResourceStrings.StringLookup.GetString2(1146))
                {
                    try
                    {
                        AppendLog(ResourceStrings.StringLookup.GetString2(21612) +
                                  new FileInfo(file).Name);
                        // Each matching file discards the previous working folder and makes a new
                        // GUID-named one under the system temp path. With several matches, the
                        // fields end up describing the last file that loaded.
                        CleanupTemp();
                        tempDirectory =
                            Path.GetTempPath() +
                            Guid.NewGuid();
                        // The content subfolder created here uses the same name that PackageClick
                        // later uses for this content inside the archive.
                        Directory.CreateDirectory(tempDirectory)
                            .CreateSubdirectory(
                                ResourceStrings.StringLookup.GetString2(21654));
                        LoadPluginInfo(file);
                        // Editing is unlocked only after LoadPluginInfo returns; if it throws, the
                        // exception is logged and the controls keep their current state.
                        foreach (Control control in editableControls)
                        {
                            control.Enabled = true;
                        }
                    }
                    catch (Exception ex) {
                        AppendLog(
                            ResourceStrings.StringLookup.GetString2(21674) + ex);
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BrowseOutputClick(object sender, EventArgs e) {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.SelectedPath = Application.StartupPath;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                outputFolderTextBox.Text = dialog.SelectedPath;
            }
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LoadPluginInfo(string path) {
            // The file type decides which service locator and loader are started. The metadata is
            // then read from the script's Info or the sandboxed plugin's settings Info.
            bool isScript = false;
            string extension = Path.GetExtension(path)
                .ToLower();
            if (extension == ResourceStrings.StringLookup.GetString2(1192) ||
                extension == ResourceStrings.StringLookup.GetString2(1146))
            {
                isScript = true;
            }

            string name;
            string version;
            string description;
            string link;
            Image image;
            if (isScript)
            {
                SecondaryServiceLocator.Initialize();
                // Loader messages are routed into this form's log through LoaderLog before the
                // loader starts, so its progress output appears in the log box.
                AsyncLoader<ScriptPlugin>.Log =
                    new AsyncLoader<ScriptPlugin>.LogHandler(LoaderLog);
                ScriptPlugin script = new ScriptPlugin(path);
                AsyncLoader<ScriptPlugin>.StartLoader(script);
                name = script.GetScript().Info.Name;
                version = script.GetScript().Info.Version;
                description = script.GetScript().Info.Description;
                link = script.GetScript().Info.Link;
                image = (Image)script.GetScript().Info.Image;
            }
            else
            {
                PrimaryServiceLocator.Initialize();
                AsyncLoader<SandboxedPlugin>.Log =
                    new AsyncLoader<SandboxedPlugin>.LogHandler(LoaderLog);
                // The sandboxed plugin is loaded at the fullest trust level in normal mode, and
                // its settings are read right after StartLoader returns.
                SandboxedPlugin plugin = new SandboxedPlugin(path,
                    AppDomainSandbox.TrustLevel.Fullest, LoadMode.Normal);
                AsyncLoader<SandboxedPlugin>.StartLoader(plugin);
                name = plugin.GetSettings().Info.Name;
                version = plugin.GetSettings().Info.Version;
                description = plugin.GetSettings().Info.Description;
                link = plugin.GetSettings().Info.Link;
                image = (Image)plugin.GetSettings().Info.Image;
            }

            nameTextBox.Text = name;
            versionTextBox.Text = version;
            descriptionTextBox.Text = description;
            // A non-empty link that lacks the expected prefix gets the same default prefix the
            // link box starts with. An empty or null link is left as is, which keeps the Package
            // button disabled.
            if (!string.IsNullOrEmpty(link) &&
                !link.StartsWith(ResourceStrings.StringLookup.GetString2(21744)))
            {
                link = ResourceStrings.StringLookup.GetString2(540) + link;
            }

            linkTextBox.Text = link;
            if (imagePictureBox.Image != null)
                imagePictureBox.Image.Dispose();
            imagePictureBox.Image = image;
            // The extracted image is written as PNG into the working folder, and its path fills
            // the image box. That way ValidateInput finds an existing file even when the user
            // never browses for an image.
            string imagePath = tempDirectory + ResourceStrings.StringLookup.GetString2(21756);
            image.Save(imagePath,
                System.Drawing.Imaging.ImageFormat.Png);
            imagePathTextBox.Text = imagePath;
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LoaderLog(string message) {
            AppendLog(message);
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void PackageClick(object sender, EventArgs e) {
            try {
                ValidateInput();
                string manifest = BuildManifest();
                DirectoryInfo contentDirectory = new DirectoryInfo(tempDirectory +
                                                    ResourceStrings.StringLookup.GetString2(21796));
                using (FileStream manifestStream = File.Create(contentDirectory.FullName +
                                                  ResourceStrings.StringLookup.GetString2(21818)))
                {
                    using (StreamWriter writer =
                           new StreamWriter(manifestStream))
                    {
                        writer.Write(manifest);
                    }
                }

                // The copy is skipped when the image already sits at its destination, since
                // File.Copy onto the same file fails. When the user picked another image, it
                // overwrites the destination.
                if (imagePathTextBox.Text != contentDirectory.FullName +
                    ResourceStrings.StringLookup.GetString2(21840))
                {
                    File.Copy(imagePathTextBox.Text,
                        contentDirectory.FullName + ResourceStrings.StringLookup.GetString2(21840),
                        true);
                }

                string archivePath = tempDirectory + ResourceStrings.StringLookup.GetString2(21862);
                using (FileItemCollection archive = new FileItemCollection())
                {
                    AppendLog(ResourceStrings.StringLookup.GetString2(21874));
                    // The archive holds two folders: the manifest and image content under one
                    // name, and the unchanged plugin folder under another.
                    archive.AddDirectory(contentDirectory.FullName,
                        ResourceStrings.StringLookup.GetString2(21654));
                    archive.AddDirectory(pluginFolderTextBox.Text,
                        ResourceStrings.StringLookup.GetString2(21916));
                    archive.Save(archivePath);
                }

                // The output file name joins the entered name and version with a separator, so a
                // new version does not overwrite an older package in the same folder.
                string packagePath = Path.Combine(
                    outputFolderTextBox.Text,
                    nameTextBox.Text +
                    ResourceStrings.StringLookup.GetString2(882) +
                    versionTextBox.Text +
                    ResourceStrings.StringLookup.GetString2(21942));
                using (System.IO.FileStream packageStream =
                       System.IO.File.Create(packagePath))
                {
                    using (BinaryWriter packageWriter =
                           new BinaryWriter(packageStream))
                    {
                        int index;
                        // The package starts with a 512-byte block of zeros, and the archive bytes
                        // follow at offset 512.
                        for (index = 0; index < 512; index++)
                        {
                            packageWriter.Write(((byte)(0)));
                        }

                        FileStream archiveStream = File.OpenRead(archivePath);
                        using (archiveStream)
                        {
                            // The archive is copied in 32000-byte chunks until Read returns 0. For
                            // example, a 70000-byte archive is copied as 32000, 32000 and 6000
                            // bytes, giving a 70512-byte package.
                            byte[] buffer = new byte[32000];
                            int read;
                            using (BinaryReader reader =
                                   new BinaryReader(archiveStream))
                            {
                                while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    packageWriter.Write(buffer, 0, read);
                                }
                            }
                        }
                    }
                }

                AppendLog(ResourceStrings.StringLookup.GetString2(21954) + packagePath);
            }
            catch (Exception ex) {
                AppendLog(ResourceStrings.StringLookup.GetString2(21576) + ex.Message);
            }
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ValidateInput() {
            // Both constructors are called only for their exceptions. The link must parse as an
            // absolute URI, and the version must have two to four numeric parts, so "1.2" passes
            // while "1" or "abc" throws.
            new System.Uri(linkTextBox.Text);
            new System.Version(versionTextBox.Text);
            if (!File.Exists(imagePathTextBox.Text))
            {
                throw new
                    System.ApplicationException(ResourceStrings.StringLookup.GetString2(21992) +
                                                imagePathTextBox.Text);
            }

            // The image extension is compared in lower case, so upper-case extensions are accepted
            // too.
            if (new FileInfo(imagePathTextBox.Text).Extension.ToLower() !=
                ResourceStrings.StringLookup.GetString2(22026))
            {
                throw new
                    System.ApplicationException(ResourceStrings.StringLookup.GetString2(22038) +
                                                imagePathTextBox.Text);
            }

            // The output and plugin folders are checked last. Any failure throws, and PackageClick
            // logs it and stops before anything is written.
            if (!Directory.Exists(outputFolderTextBox.Text))
            {
                throw new
                    System.ApplicationException(ResourceStrings.StringLookup.GetString2(22102) +
                                                outputFolderTextBox.Text);
            }

            if (!Directory.Exists(pluginFolderTextBox.Text))
            {
                throw new
                    System.ApplicationException(ResourceStrings.StringLookup.GetString2(22162) +
                                                pluginFolderTextBox.Text);
            }
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string BuildManifest() {
            // The manifest is one root element with an attribute and five CDATA child elements in
            // a fixed order. The lookup string 1092 names both the root attribute and the version
            // element.
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
            xmlWriter.Formatting = System.Xml.Formatting.Indented;
            xmlWriter.WriteStartElement(ResourceStrings.StringLookup.GetString2(22222));
            xmlWriter.WriteAttributeString(ResourceStrings.StringLookup.GetString2(1092),
                ResourceStrings.StringLookup.GetString2(22266));
            WriteCDataElement(xmlWriter, ResourceStrings.StringLookup.GetString2(22272), nameTextBox.Text);
            WriteCDataElement(xmlWriter, ResourceStrings.StringLookup.GetString2(22298),
                linkTextBox.Text);
            WriteCDataElement(xmlWriter, ResourceStrings.StringLookup.GetString2(1092),
                versionTextBox.Text);
            // The checkbox state is written as one of two fixed strings rather than as a boolean.
            WriteCDataElement(xmlWriter, ResourceStrings.StringLookup.GetString2(22330), optionCheckBox.Checked
                ? ResourceStrings.StringLookup.GetString2(22370)
                : ResourceStrings.StringLookup.GetString2(22364));
            WriteCDataElement(xmlWriter, ResourceStrings.StringLookup.GetString2(1066),
                descriptionTextBox.Text);
            xmlWriter.WriteEndElement();
            // Closing the XML writer flushes pending output into the StringWriter, so ToString
            // returns the complete document.
            xmlWriter.Close();
            return stringWriter.ToString();
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteCDataElement(XmlTextWriter writer, string elementName, string value) {
            // CDATA lets descriptions contain markup characters without escaping. WriteCData
            // throws an ArgumentException if the value contains the CDATA end marker.
            writer.WriteStartElement(elementName);
            writer.WriteCData(value);
            writer.WriteEndElement();
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AppendLog(string message) {
            // Each message is followed by a fixed separator string so that consecutive entries
            // stay apart in the read-only log box.
            logTextBox.AppendText(message + ResourceStrings.StringLookup.GetString2(22376));
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void FormClosingHandler(object sender, FormClosingEventArgs e) {
            // The working folder is removed on close whether or not a package was produced.
            CleanupTemp();
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CleanupTemp() {
            try {
                if (!string.IsNullOrEmpty(tempDirectory)) {
                    // The folder is deleted recursively, then the archive path that PackageClick
                    // builds from the same folder prefix is deleted. The empty catch below lets a
                    // reload or close go on even if deletion fails.
                    Directory.Delete(tempDirectory, true);
                    File.Delete(tempDirectory + ResourceStrings.StringLookup.GetString2(21862));
                }
            }
            catch {
            }
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void HelpClick(object sender, EventArgs e) {
            // The help target is handed to the shell via Process.Start. If that throws, the target
            // is written to the log inside a message so the user can open it by hand.
            string target = ResourceStrings.StringLookup.GetString2(22384);
            try
            {
                System.Diagnostics.Process.Start(target);
            }
            catch {
                AppendLog(ResourceStrings.StringLookup.GetString2(22488) + target +
                          ResourceStrings.StringLookup.GetString2(22518));
            }
        }
    }
}
