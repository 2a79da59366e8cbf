/*
 * A Windows Forms tool with two tabs. The first builds a HyperSpin menu database from a ROM
 * folder: one game entry per file, with the description taken from the file name or from the MAME
 * -listfull output. The second reads such a database and turns each game name into a source and
 * target path using a chosen extension. It then copies the files on a BackgroundWorker, which
 * sends progress and errors back to the UI thread. Paths and options are kept in the current
 * user's registry, read when the form loads and written whenever a picker or option changes.
 * fnSetupFileLists must fill the pipe-joined lists and the root directories before RunWorkerAsync,
 * because Copier_DoWork reads only those fields.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace HyperROM2XML
{
    public class frmMain : Form
    {
        /// <summary>
        /// InitializeComponent never assigns this, so Dispose's null check skips it.
        /// </summary>
        private IContainer components;
        private TextBox txtROM2XML_Directory;
        private TextBox txtROM2XML_XMLFile;
        private Button btnROM2XML_Directory;
        private Button btnROM2XML_XMLFile;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        /// <summary>
        /// The three directory pickers share this one dialog; each seeds SelectedPath from its own
        /// text box before showing it.
        /// </summary>
        private FolderBrowserDialog fbdFolder;
        private SaveFileDialog sfdSave;
        private LinkLabel lnkHyperSpin;
        private TabControl tabMain;
        private TabPage tabROMtoXML;
        private TabPage tabXMLtoROM;
        private GroupBox groupBox5;
        private TextBox txtXML2ROM_TargetDirectory;
        private Button btnXML2ROM_TargetDirectory;
        private GroupBox groupBox3;
        private TextBox txtXML2ROM_HyperSpinXML;
        private Button btnXML2ROM_HyperSpinXML;
        private GroupBox groupBox4;
        private TextBox txtXML2ROM_SourceDirectory;
        private Button btnXML2ROM_SourceDirectory;
        private Button btnXML2ROM_Go;
        private ProgressBar pbWork;
        /// <summary>
        /// The database picker and the MAME executable picker share this dialog, which is why each
        /// resets Filter before showing it.
        /// </summary>
        private OpenFileDialog ofdLoad;
        private Label lblCurrentFile;
        private GroupBox groupBox6;
        private TextBox txtFileExt;
        private CheckBox chkIsMAME;
        private GroupBox groupBox7;
        private TextBox txtROM2XMLMameEXE;
        private Button btnMAME_EXE;
        private CheckBox chkROM2XML_RemoveTags;
        private Button btnROM2XML_Go;
        private BackgroundWorker mCopier;
        /// <summary>
        /// Handed to BeginInvoke and Invoke, so the worker's progress and error reports run on the
        /// UI thread.
        /// </summary>
        private frmMain.ProgressChanged OnChange;
        private frmMain.CopyError OnError;
        /// <summary>
        /// Full paths joined by '|', filled by fnSetupFileLists; entry i of the source list pairs
        /// with entry i of the target list.
        /// </summary>
        private string strSourceFileList;
        private string strTargetFileList;
        /// <summary>
        /// Roots that every source and target path must stay inside, as checked by fnIsInDirectory
        /// before each copy.
        /// </summary>
        private string strSourceDirectory;
        private string strTargetDirectory;
        private string strCurrentFile;
        /// <summary>
        /// Hold -1 until Copier_DoWork sets the total and resets the copied count to zero.
        /// </summary>
        private int intFiles;
        private int intFilesCopied;
        /// <summary>
        /// Static, so every instance and the static registry helpers share one location, which the
        /// static constructor sets.
        /// </summary>
        private static string subKey;
        private static RegistryKey baseRegistryKey;

        /// <summary>
        /// Releases the component container only on an explicit dispose; base.Dispose then releases
        /// the controls themselves.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places every control and wires its handler. The extension box gets its "zip"
        /// default, and the remove-tags box is checked, before their change handlers are attached,
        /// so construction writes nothing to the registry. Only later changes, including those made
        /// by fnLoadSettings, are written.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(frmMain));
            this.txtROM2XML_Directory = new TextBox();
            this.txtROM2XML_XMLFile = new TextBox();
            this.btnROM2XML_Directory = new Button();
            this.btnROM2XML_XMLFile = new Button();
            this.groupBox1 = new GroupBox();
            this.groupBox2 = new GroupBox();
            this.fbdFolder = new FolderBrowserDialog();
            this.sfdSave = new SaveFileDialog();
            this.lnkHyperSpin = new LinkLabel();
            this.tabMain = new TabControl();
            this.tabROMtoXML = new TabPage();
            this.chkROM2XML_RemoveTags = new CheckBox();
            this.btnROM2XML_Go = new Button();
            this.groupBox7 = new GroupBox();
            this.txtROM2XMLMameEXE = new TextBox();
            this.btnMAME_EXE = new Button();
            this.chkIsMAME = new CheckBox();
            this.tabXMLtoROM = new TabPage();
            this.btnXML2ROM_Go = new Button();
            this.groupBox6 = new GroupBox();
            this.txtFileExt = new TextBox();
            this.lblCurrentFile = new Label();
            this.pbWork = new ProgressBar();
            this.groupBox5 = new GroupBox();
            this.txtXML2ROM_TargetDirectory = new TextBox();
            this.btnXML2ROM_TargetDirectory = new Button();
            this.groupBox3 = new GroupBox();
            this.txtXML2ROM_HyperSpinXML = new TextBox();
            this.btnXML2ROM_HyperSpinXML = new Button();
            this.groupBox4 = new GroupBox();
            this.txtXML2ROM_SourceDirectory = new TextBox();
            this.btnXML2ROM_SourceDirectory = new Button();
            this.ofdLoad = new OpenFileDialog();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tabMain.SuspendLayout();
            this.tabROMtoXML.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.tabXMLtoROM.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.SuspendLayout();
            this.txtROM2XML_Directory.Location = new System.Drawing.Point(6, 0x13);
            this.txtROM2XML_Directory.Name = "txtROM2XML_Directory";
            this.txtROM2XML_Directory.Size = new System.Drawing.Size(0x138, 20);
            this.txtROM2XML_Directory.TabIndex = 0;
            this.txtROM2XML_XMLFile.Location = new System.Drawing.Point(6, 0x13);
            this.txtROM2XML_XMLFile.Name = "txtROM2XML_XMLFile";
            this.txtROM2XML_XMLFile.Size = new System.Drawing.Size(0x138, 20);
            this.txtROM2XML_XMLFile.TabIndex = 1;
            this.btnROM2XML_Directory.Location = new System.Drawing.Point(0x144, 0x11);
            this.btnROM2XML_Directory.Name = "btnROM2XML_Directory";
            this.btnROM2XML_Directory.Size = new System.Drawing.Size(0x1a, 0x17);
            this.btnROM2XML_Directory.TabIndex = 2;
            this.btnROM2XML_Directory.Text = "...";
            this.btnROM2XML_Directory.UseVisualStyleBackColor = true;
            this.btnROM2XML_Directory.Click += new EventHandler(this.btnDirectory_Click);
            this.btnROM2XML_XMLFile.Location = new System.Drawing.Point(0x144, 0x11);
            this.btnROM2XML_XMLFile.Name = "btnROM2XML_XMLFile";
            this.btnROM2XML_XMLFile.Size = new System.Drawing.Size(0x1a, 0x17);
            this.btnROM2XML_XMLFile.TabIndex = 3;
            this.btnROM2XML_XMLFile.Text = "...";
            this.btnROM2XML_XMLFile.UseVisualStyleBackColor = true;
            this.btnROM2XML_XMLFile.Click += new EventHandler(this.btnXMLFile_Click);
            this.groupBox1.Controls.Add(this.txtROM2XML_Directory);
            this.groupBox1.Controls.Add(this.btnROM2XML_Directory);
            this.groupBox1.Location = new System.Drawing.Point(6, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(0x163, 50);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Rom Directory";
            this.groupBox2.Controls.Add(this.txtROM2XML_XMLFile);
            this.groupBox2.Controls.Add(this.btnROM2XML_XMLFile);
            this.groupBox2.Location = new System.Drawing.Point(6, 0x3e);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(0x163, 0x30);
            this.groupBox2.TabIndex = 5;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Save as HyperSpin Database XML";
            this.sfdSave.Filter = "HyperSpin XML Database Files|*.xml";
            this.lnkHyperSpin.AutoSize = true;
            this.lnkHyperSpin.Location = new System.Drawing.Point(0xf3, 6);
            this.lnkHyperSpin.Name = "lnkHyperSpin";
            this.lnkHyperSpin.Size = new System.Drawing.Size(0x85, 13);
            this.lnkHyperSpin.TabIndex = 8;
            this.lnkHyperSpin.TabStop = true;
            this.lnkHyperSpin.Text = "Visit HyperSpin Homepage";
            this.lnkHyperSpin.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkHyperSpin_LinkClicked);
            this.tabMain.Controls.Add(this.tabROMtoXML);
            this.tabMain.Controls.Add(this.tabXMLtoROM);
            this.tabMain.Location = new System.Drawing.Point(5, 5);
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            this.tabMain.Size = new System.Drawing.Size(0x179, 0xfd);
            this.tabMain.TabIndex = 9;
            this.tabROMtoXML.Controls.Add(this.chkROM2XML_RemoveTags);
            this.tabROMtoXML.Controls.Add(this.btnROM2XML_Go);
            this.tabROMtoXML.Controls.Add(this.groupBox7);
            this.tabROMtoXML.Controls.Add(this.chkIsMAME);
            this.tabROMtoXML.Controls.Add(this.groupBox1);
            this.tabROMtoXML.Controls.Add(this.groupBox2);
            this.tabROMtoXML.Location = new System.Drawing.Point(4, 0x16);
            this.tabROMtoXML.Name = "tabROMtoXML";
            this.tabROMtoXML.Padding = new Padding(3);
            this.tabROMtoXML.Size = new System.Drawing.Size(0x171, 0xe3);
            this.tabROMtoXML.TabIndex = 0;
            this.tabROMtoXML.Text = "ROM2XML";
            this.tabROMtoXML.UseVisualStyleBackColor = true;
            this.chkROM2XML_RemoveTags.AutoSize = true;
            this.chkROM2XML_RemoveTags.Checked = true;
            this.chkROM2XML_RemoveTags.CheckState = CheckState.Checked;
            this.chkROM2XML_RemoveTags.Location = new System.Drawing.Point(6, 0xca);
            this.chkROM2XML_RemoveTags.Name = "chkROM2XML_RemoveTags";
            this.chkROM2XML_RemoveTags.Size = new System.Drawing.Size(0xcb, 0x11);
            this.chkROM2XML_RemoveTags.TabIndex = 11;
            this.chkROM2XML_RemoveTags.Text = "Remove Tags from Game Description";
            this.chkROM2XML_RemoveTags.UseVisualStyleBackColor = true;
            this.chkROM2XML_RemoveTags.CheckedChanged += new EventHandler(this.chkROM2XML_RemoveTags_CheckedChanged);
            this.btnROM2XML_Go.Location = new System.Drawing.Point(0x11b, 0xc6);
            this.btnROM2XML_Go.Name = "btnROM2XML_Go";
            this.btnROM2XML_Go.Size = new System.Drawing.Size(0x4b, 0x17);
            this.btnROM2XML_Go.TabIndex = 10;
            this.btnROM2XML_Go.Text = "Go";
            this.btnROM2XML_Go.UseVisualStyleBackColor = true;
            this.btnROM2XML_Go.Click += new EventHandler(this.btnROM2XML_Go_Click);
            this.groupBox7.Controls.Add(this.txtROM2XMLMameEXE);
            this.groupBox7.Controls.Add(this.btnMAME_EXE);
            this.groupBox7.Location = new System.Drawing.Point(0x56, 0x74);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(0x113, 0x33);
            this.groupBox7.TabIndex = 9;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "MAME Executable";
            this.txtROM2XMLMameEXE.Location = new System.Drawing.Point(6, 0x13);
            this.txtROM2XMLMameEXE.Name = "txtROM2XMLMameEXE";
            this.txtROM2XMLMameEXE.Size = new System.Drawing.Size(0xe8, 20);
            this.txtROM2XMLMameEXE.TabIndex = 4;
            this.btnMAME_EXE.Location = new System.Drawing.Point(0xf4, 0x13);
            this.btnMAME_EXE.Name = "btnMAME_EXE";
            this.btnMAME_EXE.Size = new System.Drawing.Size(0x1a, 0x17);
            this.btnMAME_EXE.TabIndex = 5;
            this.btnMAME_EXE.Text = "...";
            this.btnMAME_EXE.UseVisualStyleBackColor = true;
            this.btnMAME_EXE.Click += new EventHandler(this.btnMAME_EXE_Click);
            this.chkIsMAME.AutoSize = true;
            this.chkIsMAME.Location = new System.Drawing.Point(6, 0x89);
            this.chkIsMAME.Name = "chkIsMAME";
            this.chkIsMAME.Size = new System.Drawing.Size(0x44, 0x11);
            this.chkIsMAME.TabIndex = 8;
            this.chkIsMAME.Text = "is MAME";
            this.chkIsMAME.UseVisualStyleBackColor = true;
            this.chkIsMAME.CheckedChanged += new EventHandler(this.chkIsMAME_CheckedChanged);
            this.tabXMLtoROM.Controls.Add(this.btnXML2ROM_Go);
            this.tabXMLtoROM.Controls.Add(this.groupBox6);
            this.tabXMLtoROM.Controls.Add(this.lblCurrentFile);
            this.tabXMLtoROM.Controls.Add(this.pbWork);
            this.tabXMLtoROM.Controls.Add(this.groupBox5);
            this.tabXMLtoROM.Controls.Add(this.groupBox3);
            this.tabXMLtoROM.Controls.Add(this.groupBox4);
            this.tabXMLtoROM.Location = new System.Drawing.Point(4, 0x16);
            this.tabXMLtoROM.Name = "tabXMLtoROM";
            this.tabXMLtoROM.Padding = new Padding(3);
            this.tabXMLtoROM.Size = new System.Drawing.Size(0x171, 0xe3);
            this.tabXMLtoROM.TabIndex = 1;
            this.tabXMLtoROM.Text = "XML2ROM";
            this.tabXMLtoROM.UseVisualStyleBackColor = true;
            this.btnXML2ROM_Go.Location = new System.Drawing.Point(0x11b, 0xc6);
            this.btnXML2ROM_Go.Name = "btnXML2ROM_Go";
            this.btnXML2ROM_Go.Size = new System.Drawing.Size(0x4b, 0x17);
            this.btnXML2ROM_Go.TabIndex = 9;
            this.btnXML2ROM_Go.Text = "Go";
            this.btnXML2ROM_Go.UseVisualStyleBackColor = true;
            this.btnXML2ROM_Go.Click += new EventHandler(this.btnXML2ROM_Go_Click);
            this.groupBox6.Controls.Add(this.txtFileExt);
            this.groupBox6.Location = new System.Drawing.Point(0x129, 6);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(0x40, 50);
            this.groupBox6.TabIndex = 7;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Rom Ext";
            this.txtFileExt.Location = new System.Drawing.Point(6, 0x13);
            this.txtFileExt.Name = "txtFileExt";
            this.txtFileExt.Size = new System.Drawing.Size(0x34, 20);
            this.txtFileExt.TabIndex = 0;
            this.txtFileExt.Text = "zip";
            this.txtFileExt.TextChanged += new EventHandler(this.txtFileExt_TextChanged);
            this.lblCurrentFile.AutoSize = true;
            this.lblCurrentFile.Location = new System.Drawing.Point(11, 0xcb);
            this.lblCurrentFile.Name = "lblCurrentFile";
            this.lblCurrentFile.Size = new System.Drawing.Size(0, 13);
            this.lblCurrentFile.TabIndex = 11;
            this.pbWork.Location = new System.Drawing.Point(8, 170);
            this.pbWork.Maximum = 10;
            this.pbWork.Name = "pbWork";
            this.pbWork.Size = new System.Drawing.Size(0x163, 22);
            this.pbWork.TabIndex = 10;
            this.groupBox5.Controls.Add(this.txtXML2ROM_TargetDirectory);
            this.groupBox5.Controls.Add(this.btnXML2ROM_TargetDirectory);
            this.groupBox5.Location = new System.Drawing.Point(8, 0x74);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(0x163, 0x30);
            this.groupBox5.TabIndex = 8;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Target Rom Directory";
            this.txtXML2ROM_TargetDirectory.Location = new System.Drawing.Point(6, 0x13);
            this.txtXML2ROM_TargetDirectory.Name = "txtXML2ROM_TargetDirectory";
            this.txtXML2ROM_TargetDirectory.Size = new System.Drawing.Size(0x138, 20);
            this.txtXML2ROM_TargetDirectory.TabIndex = 1;
            this.btnXML2ROM_TargetDirectory.Location = new System.Drawing.Point(0x144, 0x11);
            this.btnXML2ROM_TargetDirectory.Name = "btnXML2ROM_TargetDirectory";
            this.btnXML2ROM_TargetDirectory.Size = new System.Drawing.Size(0x1a, 0x17);
            this.btnXML2ROM_TargetDirectory.TabIndex = 3;
            this.btnXML2ROM_TargetDirectory.Text = "...";
            this.btnXML2ROM_TargetDirectory.UseVisualStyleBackColor = true;
            this.btnXML2ROM_TargetDirectory.Click += new EventHandler(this.btnXML2ROM_TargetDirectory_Click);
            this.groupBox3.Controls.Add(this.txtXML2ROM_HyperSpinXML);
            this.groupBox3.Controls.Add(this.btnXML2ROM_HyperSpinXML);
            this.groupBox3.Location = new System.Drawing.Point(6, 6);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(0x11d, 50);
            this.groupBox3.TabIndex = 6;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "HyperSpin XML";
            this.txtXML2ROM_HyperSpinXML.Location = new System.Drawing.Point(6, 0x13);
            this.txtXML2ROM_HyperSpinXML.Name = "txtXML2ROM_HyperSpinXML";
            this.txtXML2ROM_HyperSpinXML.Size = new System.Drawing.Size(0xec, 20);
            this.txtXML2ROM_HyperSpinXML.TabIndex = 0;
            this.btnXML2ROM_HyperSpinXML.Location = new System.Drawing.Point(0xf8, 0x11);
            this.btnXML2ROM_HyperSpinXML.Name = "btnXML2ROM_HyperSpinXML";
            this.btnXML2ROM_HyperSpinXML.Size = new System.Drawing.Size(0x1a, 0x17);
            this.btnXML2ROM_HyperSpinXML.TabIndex = 2;
            this.btnXML2ROM_HyperSpinXML.Text = "...";
            this.btnXML2ROM_HyperSpinXML.UseVisualStyleBackColor = true;
            this.btnXML2ROM_HyperSpinXML.Click += new EventHandler(this.btnXML2ROM_HyperSpinXML_Click);
            this.groupBox4.Controls.Add(this.txtXML2ROM_SourceDirectory);
            this.groupBox4.Controls.Add(this.btnXML2ROM_SourceDirectory);
            this.groupBox4.Location = new System.Drawing.Point(6, 0x3e);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(0x163, 0x30);
            this.groupBox4.TabIndex = 7;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Source Rom Directory";
            this.txtXML2ROM_SourceDirectory.Location = new System.Drawing.Point(6, 0x13);
            this.txtXML2ROM_SourceDirectory.Name = "txtXML2ROM_SourceDirectory";
            this.txtXML2ROM_SourceDirectory.Size = new System.Drawing.Size(0x138, 20);
            this.txtXML2ROM_SourceDirectory.TabIndex = 1;
            this.btnXML2ROM_SourceDirectory.Location = new System.Drawing.Point(0x144, 0x11);
            this.btnXML2ROM_SourceDirectory.Name = "btnXML2ROM_SourceDirectory";
            this.btnXML2ROM_SourceDirectory.Size = new System.Drawing.Size(0x1a, 0x17);
            this.btnXML2ROM_SourceDirectory.TabIndex = 3;
            this.btnXML2ROM_SourceDirectory.Text = "...";
            this.btnXML2ROM_SourceDirectory.UseVisualStyleBackColor = true;
            this.btnXML2ROM_SourceDirectory.Click += new EventHandler(this.btnXML2ROM_SourceDirectory_Click);
            this.ofdLoad.DefaultExt = "xml";
            this.ofdLoad.Filter = "HyperSpin XML Database Files|*.xml";
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(0x180, 0x106);
            base.Controls.Add(this.lnkHyperSpin);
            base.Controls.Add(this.tabMain);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.Icon = (System.Drawing.Icon)manager.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "frmMain";
            this.Text = "HyperROM2XML 1.3";
            base.Load += new EventHandler(this.frmMain_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.tabMain.ResumeLayout(false);
            this.tabROMtoXML.ResumeLayout(false);
            this.tabROMtoXML.PerformLayout();
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.tabXMLtoROM.ResumeLayout(false);
            this.tabXMLtoROM.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public frmMain()
        {
            // The counters hold -1 until a copy run starts; InitializeComponent must run before
            // the worker and delegates are wired, since the handlers touch its controls.
            this.intFiles = -1;
            this.intFilesCopied = -1;
            this.InitializeComponent();
            this.mCopier = new BackgroundWorker();
            this.mCopier.DoWork += new DoWorkEventHandler(this.Copier_DoWork);
            this.mCopier.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.Copier_RunWorkerCompleted);
            this.mCopier.WorkerSupportsCancellation = true;
            // The worker invokes OnChange through BeginInvoke, and OnError through Invoke so that
            // it waits for the user's answer.
            this.OnChange += new frmMain.ProgressChanged(this.Copier_ProgressChanged);
            this.OnError += new frmMain.CopyError(this.Copier_Error);
        }

        /// <summary>
        /// Opens the shared folder dialog at the current path and stores the choice in the text box
        /// and the registry only on OK.
        /// </summary>
        private void btnDirectory_Click(object sender, EventArgs e)
        {
            this.fbdFolder.SelectedPath = this.txtROM2XML_Directory.Text;
            if (this.fbdFolder.ShowDialog() == DialogResult.OK)
            {
                this.txtROM2XML_Directory.Text = this.fbdFolder.SelectedPath;
                WriteRegKey("ROM2XML_ROM_DIRECTORY", this.fbdFolder.SelectedPath);
            }
        }

        /// <summary>
        /// On OK the chosen path is shown and persisted; the dialog starts in the folder of the
        /// current path when there is one.
        /// </summary>
        private void btnXMLFile_Click(object sender, EventArgs e)
        {
            this.sfdSave.Filter = "HyperSpin XML Database Files|*.xml";
            if (this.txtROM2XML_XMLFile.Text != string.Empty)
            {
                this.sfdSave.InitialDirectory = Path.GetDirectoryName(this.txtROM2XML_XMLFile.Text);
            }
            if (this.sfdSave.ShowDialog() == DialogResult.OK)
            {
                this.txtROM2XML_XMLFile.Text = this.sfdSave.FileName;
                WriteRegKey("ROM2XML_HYPERSPIN_DB_XML", this.sfdSave.FileName);
            }
        }

        /// <summary>
        /// Lists only the top-level files of the ROM folder. Each file becomes a game whose name is
        /// the file name without its extension and whose description comes from fnGetDescription.
        /// Files "a.zip" and "a.7z" therefore give two entries named "a", and an empty folder gives
        /// a menu with no games. The writer replaces any existing file, and a failure is reported
        /// in a message box.
        /// </summary>
        private void fnMakeXML()
        {
            string str = "<?xml version=\"1.0\"?>\n<menu>";
            foreach (string filename in Directory.GetFiles(this.txtROM2XML_Directory.Text))
            {
                string description = this.fnGetDescription(Path.GetFileNameWithoutExtension(filename));
                str = str + "\n<game name=\"" + fnEscapeXML(Path.GetFileNameWithoutExtension(filename)) + "\" index=\"\" image=\"\">\n\t<description>" + fnEscapeXML(description) + "</description>\n\t<cloneof></cloneof>\n\t<crc></crc>\n\t<manufacturer></manufacturer>\n\t<year></year>\n\t<genre></genre>\n</game>";
            }
            str = str + "\n</menu>";
            try
            {
                StreamWriter writer = new StreamWriter(this.txtROM2XML_XMLFile.Text);
                writer.Write(str);
                writer.Close();
                MessageBox.Show("Successfully Wrote: " + this.txtROM2XML_XMLFile.Text, "Complete!", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception exception)
            {
                MessageBox.Show("Error:\n" + exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Escapes the characters that may not stand as they are in XML text or in a quoted
        /// attribute, so a name such as "Tom & Jerry" keeps the database well formed.
        /// </summary>
        private static string fnEscapeXML(string str)
        {
            // "&" must be replaced first; otherwise the "&" inside the entities added afterward
            // would be escaped again, turning "<" into "&amp;lt;".
            return str.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        /// <summary>
        /// With the box checked, the name is cut at the first '[' and then at the first '('. For
        /// example, "Pac-Man (USA) [!]" becomes "Pac-Man (USA)" and then "Pac-Man". A name that
        /// starts with a bracket, such as "[b] Game", becomes empty.
        /// </summary>
        private string fnGetDescription(string strFilename)
        {
            if (this.chkROM2XML_RemoveTags.CheckState == CheckState.Checked)
            {
                strFilename = strFilename.Split('[')[0].Trim();
                strFilename = strFilename.Split('(')[0].Trim();
            }
            return strFilename;
        }

        private void lnkHyperSpin_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Hands the address to the shell, which opens it in the default handler.
            Process.Start(@"http://www.hyperspin-fe.com/");
        }

        /// <summary>
        /// Resets the filter because the MAME picker changes it on the shared dialog; on OK the
        /// path is shown and persisted.
        /// </summary>
        private void btnXML2ROM_HyperSpinXML_Click(object sender, EventArgs e)
        {
            this.ofdLoad.Filter = "HyperSpin XML Database Files|*.xml";
            if (this.txtXML2ROM_HyperSpinXML.Text != string.Empty)
            {
                this.ofdLoad.InitialDirectory = Path.GetDirectoryName(this.txtXML2ROM_HyperSpinXML.Text);
            }
            if (this.ofdLoad.ShowDialog() == DialogResult.OK)
            {
                this.txtXML2ROM_HyperSpinXML.Text = this.ofdLoad.FileName;
                WriteRegKey("XML2ROM_HYPERSPIN_XML", this.ofdLoad.FileName);
            }
        }

        /// <summary>
        /// Same pattern as the other folder pickers: the chosen source root is shown and persisted
        /// only on OK.
        /// </summary>
        private void btnXML2ROM_SourceDirectory_Click(object sender, EventArgs e)
        {
            this.fbdFolder.SelectedPath = this.txtXML2ROM_SourceDirectory.Text;
            if (this.fbdFolder.ShowDialog() == DialogResult.OK)
            {
                this.txtXML2ROM_SourceDirectory.Text = this.fbdFolder.SelectedPath;
                WriteRegKey("XML2ROM_SOURCE_ROM_DIRECTORY", this.fbdFolder.SelectedPath);
            }
        }

        /// <summary>
        /// The chosen target root is shown and persisted only on OK.
        /// </summary>
        private void btnXML2ROM_TargetDirectory_Click(object sender, EventArgs e)
        {
            this.fbdFolder.SelectedPath = this.txtXML2ROM_TargetDirectory.Text;
            if (this.fbdFolder.ShowDialog() == DialogResult.OK)
            {
                this.txtXML2ROM_TargetDirectory.Text = this.fbdFolder.SelectedPath;
                WriteRegKey("XML2ROM_TARGET_ROM_DIRECTORY", this.fbdFolder.SelectedPath);
            }
        }

        /// <summary>
        /// Starts a copy run only when all four fields are filled and the XML file and both folders
        /// exist; otherwise the click does nothing and shows no message.
        /// </summary>
        private void btnXML2ROM_Go_Click(object sender, EventArgs e)
        {
            if ((this.txtXML2ROM_HyperSpinXML.Text != string.Empty) && (this.txtXML2ROM_SourceDirectory.Text != string.Empty) && (this.txtXML2ROM_TargetDirectory.Text != string.Empty) && (this.txtFileExt.Text != string.Empty) && File.Exists(this.txtXML2ROM_HyperSpinXML.Text) && Directory.Exists(this.txtXML2ROM_SourceDirectory.Text) && Directory.Exists(this.txtXML2ROM_TargetDirectory.Text))
            {
                this.fnChangeUI(true);
                // Shows a small fill while the list is built. Math.Min keeps the value within the
                // current Maximum, which is 10 from InitializeComponent or the entry count left
                // from the last run; after a 3-entry run the value is 3.
                this.pbWork.Value = Math.Min(5, this.pbWork.Maximum);
                this.fnSetupFileLists(this.txtXML2ROM_HyperSpinXML.Text, this.txtXML2ROM_SourceDirectory.Text, this.txtXML2ROM_TargetDirectory.Text);
                // An XML with no game lines still gives Maximum 1, because splitting an empty
                // string yields one empty element, and that entry is logged as a failure.
                this.pbWork.Maximum = this.strSourceFileList.Split('|').Length;
                // Runs Copier_DoWork on a pool thread; the tab control stays disabled until
                // Copier_RunWorkerCompleted re-enables it.
                this.mCopier.RunWorkerAsync();
            }
        }

        private void fnCopyFiles(string strInputXML, string strSourceDirectory, string strTargetDirectory)
        {
        }

        /// <summary>
        /// Runs on the worker thread and pairs the two lists by index. The source must exist, and
        /// both paths must resolve inside their roots; otherwise the entry is written to the log
        /// instead of being copied.
        /// </summary>
        private void Copier_DoWork(object sender, DoWorkEventArgs e)
        {
            string[] strSourceFiles = this.strSourceFileList.Split('|');
            string[] strTargetFiles = this.strTargetFileList.Split('|');
            string strSourceFile = string.Empty;
            string strTargetFile = string.Empty;
            // The log in the application folder is deleted and recreated, so it holds only this
            // run's failures.
            if (File.Exists(Application.StartupPath + @"\LastRun_Missing.log"))
            {
                File.Delete(Application.StartupPath + @"\LastRun_Missing.log");
            }
            StreamWriter writer = new StreamWriter(Application.StartupPath + @"\LastRun_Missing.log");
            this.intFiles = strSourceFiles.Length;
            this.intFilesCopied = 0;
            // An exception thrown for one file is handed to Copier_Error on the UI thread, and the
            // loop goes on only when the user answers OK. Such a file is not counted as copied, so
            // it appears among the failures in the summary, but it is not written to the log.
            for (int index = 0; index < strSourceFiles.Length; index++)
            {
                try
                {
                    // Each path goes through StripHTML, which also drops tabs, collapses runs of
                    // spaces and removes anything in angle brackets, so a name "a  b" is looked up
                    // as "a b".
                    this.strCurrentFile = this.StripHTML(Path.GetFileName(strSourceFiles[index]));
                    strSourceFile = this.StripHTML(strSourceFiles[index]);
                    strTargetFile = this.StripHTML(strTargetFiles[index]);
                    // The index is zero-based, so for 10 entries the bar reaches 9 of its Maximum
                    // of 10 on the last file.
                    this.BeginInvoke(this.OnChange, new object[] { new UIProgress(this.strCurrentFile, index, strSourceFile.Length) });
                    // A game name such as "..\x" resolves outside the source root, fails this
                    // check and is logged instead of being copied.
                    if (File.Exists(strSourceFile) && fnIsInDirectory(strSourceFile, this.strSourceDirectory) && fnIsInDirectory(strTargetFile, this.strTargetDirectory))
                    {
                        // Overwrites a target file that already exists.
                        File.Copy(strSourceFile, strTargetFile, true);
                        this.intFilesCopied++;
                    }
                    else
                    {
                        writer.WriteLine("Failed to Copy: \"" + this.strCurrentFile + "\"");
                    }
                }
                catch (Exception exception)
                {
                    UIError err = new UIError(exception, strSourceFile);
                    this.Invoke(this.OnError, new object[] { err });
                    // Cancel stops the loop. Entries not yet reached count as failures in the
                    // summary, though they are not logged.
                    if (err.result == DialogResult.Cancel)
                    {
                        break;
                    }
                }
            }
            // For example, 10 entries with 7 copied give "Files Copied: 7 / 10" and "Failed to
            // Copy 3 Files".
            MessageBox.Show("Files Copied: " + this.intFilesCopied + " / " + this.intFiles + "\nFailed to Copy " + (this.intFiles - this.intFilesCopied) + " Files\nSee \"LastRun_Missing.log\" for Information.", "Complete!", MessageBoxButtons.OK, MessageBoxIcon.Information);
            writer.Close();
        }

        /// <summary>
        /// Appends a separator after trimming any trailing one, so the root "C:\roms\" becomes
        /// "C:\roms\". That way "C:\roms2\a.zip" does not match it, and "C:\roms\..\a.zip" resolves
        /// to "C:\a.zip" and fails too. The comparison ignores case.
        /// </summary>
        private static bool fnIsInDirectory(string strPath, string strDirectory)
        {
            string strBase = Path.GetFullPath(strDirectory).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            return Path.GetFullPath(strPath).StartsWith(strBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs on the UI thread through BeginInvoke; the worker does not wait for it.
        /// </summary>
        private void Copier_ProgressChanged(UIProgress info)
        {
            this.pbWork.Value = info.intCurrentProgress;
            this.lblCurrentFile.Text = info.name;
        }

        /// <summary>
        /// Runs on the UI thread through Invoke, so the worker is blocked until the user answers.
        /// </summary>
        private void Copier_Error(UIError err)
        {
            string message = string.Format("Error copying file {0}\n{1}\nClick OK to continue copying files", err.path, err.msg);
            // Stores the answer in the shared UIError object, which the worker reads once Invoke
            // returns.
            err.result = MessageBox.Show(message, "Copy error", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Restores the form after a run: the tabs are re-enabled and the bar and file label are
        /// cleared.
        /// </summary>
        private void Copier_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.fnChangeUI(false);
            this.lblCurrentFile.Text = string.Empty;
            this.pbWork.Value = 0;
        }

        /// <summary>
        /// Disabling the tab control disables every input on both tabs while work is running; the
        /// HyperSpin link stays active.
        /// </summary>
        private void fnChangeUI(bool blChange)
        {
            if (blChange)
            {
                this.tabMain.Enabled = false;
            }
            else
            {
                this.tabMain.Enabled = true;
            }
        }

        /// <summary>
        /// Reads the whole XML as text rather than parsing it. For the line &lt;game name="sf2"
        /// index=""&gt;, the source root "C:\src" and the extension "zip", the source list gains
        /// "C:\src\sf2.zip|", and the target list gains the same name under the target root.
        /// </summary>
        private void fnSetupFileLists(string strHyperSpinXML, string inSourceDirectory, string inTargetDirectory)
        {
            this.strSourceDirectory = inSourceDirectory;
            this.strTargetDirectory = inTargetDirectory;
            StreamReader reader = new StreamReader(strHyperSpinXML);
            // Each line may keep a trailing '\r', but the name is taken from between the quotes,
            // so it is unaffected.
            string[] strLines = reader.ReadToEnd().Split('\n');
            reader.Close();
            string strSourceList = string.Empty;
            string strTargetList = string.Empty;
            foreach (string strLine in strLines)
            {
                // Only lines that begin with this text after any leading whitespace count. The
                // name is the text between the first pair of quotes.
                if (strLine.TrimStart().StartsWith("<game name=\""))
                {
                    strSourceList = strSourceList + inSourceDirectory + @"\" + strLine.Split('"')[1] + "." + this.txtFileExt.Text + "|";
                    strTargetList = strTargetList + inTargetDirectory + @"\" + strLine.Split('"')[1] + "." + this.txtFileExt.Text + "|";
                }
            }
            // Drops only the final separator, so both lists have the same number of entries in the
            // same order.
            this.strSourceFileList = strSourceList.TrimEnd('|');
            this.strTargetFileList = strTargetList.TrimEnd('|');
        }

        /// <summary>
        /// Applies a fixed chain of replacements in order. Line breaks and whitespace are
        /// normalised first, then head, script and style blocks are removed. Block tags become tabs
        /// or returns and every other tag is stripped. Entities are decoded next, and finally runs
        /// of returns and tabs are tidied.
        /// </summary>
        public string StripHTML(string source)
        {
            string input = source;
            input = input.Replace("\r", " ");
            input = input.Replace("\n", " ");
            input = input.Replace("\t", string.Empty);
            // Collapses any run of spaces to one, which also applies to the file paths passed in
            // by Copier_DoWork.
            input = Regex.Replace(input, "( )+", " ");
            // Opening tags with attributes are first reduced to a bare "<head>", so the block
            // pattern below can find them.
            input = Regex.Replace(input, "<( )*head([^>])*>", "<head>", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, @"(<( )*(/)( )*head( )*>)", "</head>", RegexOptions.IgnoreCase);
            // The greedy ".*" removes everything from the first "<head>" to the last "</head>";
            // line breaks are already spaces, so the match can span the whole input.
            input = Regex.Replace(input, "(<head>).*(</head>)", string.Empty, RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "<( )*script([^>])*>", "<script>", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, @"(<( )*(/)( )*script( )*>)", "</script>", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "(<script>).*(</script>)", string.Empty, RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "<( )*style([^>])*>", "<style>", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, @"(<( )*(/)( )*style( )*>)", "</style>", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "(<style>).*(</style>)", string.Empty, RegexOptions.IgnoreCase);
            // Table cells become tabs, and line and list breaks become one return; div, table row
            // and paragraph tags become two returns.
            input = Regex.Replace(input, "<( )*td([^>])*>", "\t", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "<( )*br( )*>", "\r", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "<( )*li( )*>", "\r", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "<( )*div([^>])*>", "\r\r", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "<( )*tr([^>])*>", "\r\r", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "<( )*p([^>])*>", "\r\r", RegexOptions.IgnoreCase);
            // Any tag left after the block-level rewrites is removed here, before the entities are
            // decoded. This is why an encoded "&lt;b&gt;" survives as the literal text "<b>".
            input = Regex.Replace(input, "<[^>]*>", string.Empty, RegexOptions.IgnoreCase);
            input = Regex.Replace(input, " ", " ", RegexOptions.IgnoreCase);
            // These decodings run after the tag removal, so any tag they produce survives as text.
            input = Regex.Replace(input, "&bull;", " * ", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "&lsaquo;", "<", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "&rsaquo;", ">", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "&trade;", @"™", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "&frasl;", "/", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "&lt;", "<", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "&gt;", ">", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "&copy;", "©", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "&reg;", @"®", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "&#039;", @"′", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "&#150;", "–", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "â€“", "–", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "&#133;", @"…", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "&#151;", "—", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "&#153;", @"™", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "&#034;", @"″", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "&#178;", "²", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "&#179;", "³", RegexOptions.IgnoreCase);
            // "&amp;" is decoded last, so "&amp;lt;" becomes "&lt;" rather than "<".
            input = Regex.Replace(input, "&amp;", "&", RegexOptions.IgnoreCase);
            // Heading tags can still be present here only if they came from decoded entities such
            // as "&lt;h1&gt;".
            input = Regex.Replace(input, "<h1>", string.Empty, RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "</h1>", string.Empty, RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "<h2>", string.Empty, RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "</h2>", string.Empty, RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "<h3>", string.Empty, RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "</h3>", string.Empty, RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "<h4>", string.Empty, RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "</h4>", string.Empty, RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "<h5>", string.Empty, RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "</h5>", string.Empty, RegexOptions.IgnoreCase);
            input = input.Replace("\n", "\r");
            // Strips spaces and tabs that sit between returns or tabs, so blank lines hold only
            // returns.
            input = Regex.Replace(input, "(\r)( )+(\r)", "\r\r", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "(\t)( )+(\t)", "\t\t", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "(\t)( )+(\r)", "\t\r", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "(\r)( )+(\t)", "\r\t", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "(\r)(\t)+(\r)", "\r\r", RegexOptions.IgnoreCase);
            input = Regex.Replace(input, "(\r)(\t)+", "\r\t", RegexOptions.IgnoreCase);
            // Each pass replaces runs of returns and tabs and then lengthens both patterns by one
            // character. The first pass replaces three returns with two and five tabs with four,
            // and the loop runs once per character of the input.
            string strReturns = "\r\r\r";
            string strTabs = "\t\t\t\t\t";
            for (int i = 0; i < input.Length; i++)
            {
                input = input.Replace(strReturns, "\r\r");
                input = input.Replace(strTabs, "\t\t\t\t");
                strReturns = strReturns + "\r";
                strTabs = strTabs + "\t";
            }
            return input;
        }

        /// <summary>
        /// Each value that is present overwrites the default in its control. Setting the extension
        /// text, or changing a box's checked state, fires that control's change handler, which
        /// writes the same value back to the registry.
        /// </summary>
        public void fnLoadSettings()
        {
            // Each setting is read twice, once to test for null and once to use it; a missing key
            // or value leaves the control unchanged.
            if (ReadRegKey("ROM2XML_ROM_DIRECTORY") != null)
            {
                this.txtROM2XML_Directory.Text = ReadRegKey("ROM2XML_ROM_DIRECTORY");
            }
            if (ReadRegKey("ROM2XML_HYPERSPIN_DB_XML") != null)
            {
                this.txtROM2XML_XMLFile.Text = ReadRegKey("ROM2XML_HYPERSPIN_DB_XML");
            }
            if (ReadRegKey("XML2ROM_HYPERSPIN_XML") != null)
            {
                this.txtXML2ROM_HyperSpinXML.Text = ReadRegKey("XML2ROM_HYPERSPIN_XML");
            }
            if (ReadRegKey("XML2ROM_SOURCE_ROM_DIRECTORY") != null)
            {
                this.txtXML2ROM_SourceDirectory.Text = ReadRegKey("XML2ROM_SOURCE_ROM_DIRECTORY");
            }
            if (ReadRegKey("XML2ROM_TARGET_ROM_DIRECTORY") != null)
            {
                this.txtXML2ROM_TargetDirectory.Text = ReadRegKey("XML2ROM_TARGET_ROM_DIRECTORY");
            }
            if (ReadRegKey("ROM_EXTENSION") != null)
            {
                this.txtFileExt.Text = ReadRegKey("ROM_EXTENSION");
            }
            if (ReadRegKey("REMOVE_TAGS") != null)
            {
                // Anything stored other than "Unchecked" checks the box, including
                // "Indeterminate".
                if (ReadRegKey("REMOVE_TAGS") == "Unchecked")
                {
                    this.chkROM2XML_RemoveTags.CheckState = CheckState.Unchecked;
                }
                else
                {
                    this.chkROM2XML_RemoveTags.CheckState = CheckState.Checked;
                }
            }
            if (ReadRegKey("IS_MAME") != null)
            {
                if (ReadRegKey("IS_MAME") == "Unchecked")
                {
                    this.chkIsMAME.CheckState = CheckState.Unchecked;
                }
                else
                {
                    this.chkIsMAME.CheckState = CheckState.Checked;
                }
            }
            if (ReadRegKey("MAME_EXE") != null)
            {
                this.txtROM2XMLMameEXE.Text = ReadRegKey("MAME_EXE");
            }
        }

        /// <summary>
        /// The setter changes the static field, so it moves the location used by every instance and
        /// by ReadRegKey and WriteRegKey.
        /// </summary>
        public string SubKey
        {
            get
            {
                return subKey;
            }
            set
            {
                subKey = value;
            }
        }

        public RegistryKey BaseRegistryKey
        {
            get
            {
                return baseRegistryKey;
            }
            set
            {
                baseRegistryKey = value;
            }
        }

        /// <summary>
        /// Opens the key read-only and returns null when the key is missing. Value names are
        /// upper-cased, so the caller's casing does not matter.
        /// </summary>
        public static string ReadRegKey(string KeyName)
        {
            RegistryKey key = baseRegistryKey.OpenSubKey(subKey);
            if (key == null)
            {
                return null;
            }
            try
            {
                // A value that is not a string makes the cast throw, and the catch turns that into
                // null as well; finally closes the key on every path.
                return (string)key.GetValue(KeyName.ToUpper());
            }
            catch
            {
                return null;
            }
            finally
            {
                key.Close();
            }
        }

        /// <summary>
        /// Creates the key if needed and stores the value under the upper-cased name. The catch
        /// discards every error, so a failed write is silent.
        /// </summary>
        public static void WriteRegKey(string KeyName, object Value)
        {
            try
            {
                RegistryKey key = baseRegistryKey.CreateSubKey(subKey);
                key.SetValue(KeyName.ToUpper(), Value);
                key.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Settings are applied on Load, after the constructor has built every control.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            this.fnLoadSettings();
        }

        private void txtFileExt_TextChanged(object sender, EventArgs e)
        {
            // Fires on every edit, so each keystroke in the extension box is persisted.
            WriteRegKey("ROM_EXTENSION", this.txtFileExt.Text);
        }

        private void chkROM2XML_RemoveTags_CheckedChanged(object sender, EventArgs e)
        {
            // Stores the enum name, which fnLoadSettings compares against "Unchecked".
            WriteRegKey("REMOVE_TAGS", this.chkROM2XML_RemoveTags.CheckState.ToString());
        }

        private void chkIsMAME_CheckedChanged(object sender, EventArgs e)
        {
            WriteRegKey("IS_MAME", this.chkIsMAME.CheckState.ToString());
        }

        /// <summary>
        /// Switches the shared open dialog to executables; the database picker switches it back
        /// before its own use.
        /// </summary>
        private void btnMAME_EXE_Click(object sender, EventArgs e)
        {
            this.ofdLoad.Filter = "Mame Executable|*.exe";
            if (this.txtROM2XMLMameEXE.Text != string.Empty)
            {
                this.ofdLoad.InitialDirectory = Path.GetDirectoryName(this.txtROM2XMLMameEXE.Text);
            }
            if (this.ofdLoad.ShowDialog() == DialogResult.OK)
            {
                this.txtROM2XMLMameEXE.Text = this.ofdLoad.FileName;
                WriteRegKey("MAME_EXE", this.ofdLoad.FileName);
            }
        }

        /// <summary>
        /// Needs both the database path and the ROM folder. Without "is MAME" only the folder must
        /// exist; with it the executable must also exist, and a failed check does nothing.
        /// </summary>
        private void btnROM2XML_Go_Click(object sender, EventArgs e)
        {
            if ((this.txtROM2XML_XMLFile.Text != string.Empty) && (this.txtROM2XML_Directory.Text != string.Empty))
            {
                if (this.chkIsMAME.CheckState != CheckState.Checked)
                {
                    if (Directory.Exists(this.txtROM2XML_Directory.Text))
                    {
                        this.fnMakeXML();
                    }
                }
                else if (Directory.Exists(this.txtROM2XML_Directory.Text) && File.Exists(this.txtROM2XMLMameEXE.Text))
                {
                    this.fnMakeMAMEXML();
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread, so the form is blocked while MAME runs. The list is built from
        /// MAME's own names and descriptions, then every top-level file in the ROM folder is
        /// matched against it by name.
        /// </summary>
        private void fnMakeMAMEXML()
        {
            this.fnChangeUI(true);
            Process process = new Process();
            process.StartInfo.FileName = this.txtROM2XMLMameEXE.Text;
            process.StartInfo.Arguments = "-listfull";
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            // Reads all output before WaitForExit, so the child cannot stall on a full output pipe
            // while this thread waits for it to exit.
            string strOutput = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();
            // A plain Hashtable compares keys case-sensitively, and Add throws if MAME lists the
            // same name twice.
            Hashtable hashtable = new Hashtable();
            foreach (string strLine in strOutput.Split('\n'))
            {
                // The header line is skipped, and so is any line with no quote, such as a
                // warning. Every other line is a name followed by a quoted description.
                if (!strLine.StartsWith("Name:") && strLine.Contains("\""))
                {
                    // For a line such as pacman "Pac-Man (Midway)", the key is "pacman" and the
                    // description is "Pac-Man (Midway)"; with tag removal that becomes "Pac-Man".
                    string key = strLine.Split('"')[0].Trim();
                    string strDescription = strLine.Split('"')[1].Trim();
                    hashtable.Add(key, strDescription);
                }
            }
            string strXML = "<?xml version=\"1.0\"?>\n<menu>";
            foreach (string strFile in Directory.GetFiles(this.txtROM2XML_Directory.Text))
            {
                try
                {
                    string name = Path.GetFileNameWithoutExtension(strFile);
                    string description = string.Empty;
                    // A file with no entry in the table keeps the empty description.
                    if (hashtable[name] != null)
                    {
                        description = this.fnGetDescription(hashtable[name].ToString());
                    }
                    // Any exception while building an entry drops that one file from the database.
                    strXML = strXML + "\n<game name=\"" + fnEscapeXML(name) + "\" index=\"\" image=\"\">\n\t<description>" + fnEscapeXML(description) + "</description>\n\t<cloneof></cloneof>\n\t<crc></crc>\n\t<manufacturer></manufacturer>\n\t<year></year>\n\t<genre></genre>\n</game>";
                }
                catch
                {
                }
            }
            strXML = strXML + "\n</menu>";
            try
            {
                StreamWriter writer = new StreamWriter(this.txtROM2XML_XMLFile.Text);
                writer.Write(strXML);
                writer.Close();
                MessageBox.Show("Successfully Wrote MAMEXML: " + this.txtROM2XML_XMLFile.Text, "Complete!", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception exception)
            {
                MessageBox.Show("Error:\n" + exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            this.fnChangeUI(false);
        }

        /// <summary>
        /// Runs before the first use of the static registry helpers, and sets their default
        /// location to HKEY_CURRENT_USER\SOFTWARE\ plus the upper-cased product name.
        /// </summary>
        static frmMain()
        {
            subKey = @"SOFTWARE\" + Application.ProductName.ToUpper();
            baseRegistryKey = Registry.CurrentUser;
        }

        /// <summary>
        /// Carries a copy error to the UI thread and the user's answer back. result starts as
        /// Cancel, and Copier_Error overwrites it.
        /// </summary>
        private class UIError
        {
            public string msg;
            public string path;
            public DialogResult result;

            public UIError(Exception ex, string path_)
            {
                this.msg = ex.Message;
                this.path = path_;
                this.result = DialogResult.Cancel;
            }
        }

        /// <summary>
        /// The progress handler reads name and intCurrentProgress. Nothing reads the total.
        /// </summary>
        private class UIProgress
        {
            public string name;
            public int intCurrentProgress;
            public long intTotalProgress;

            public UIProgress(string name_, int intCurrentProgress_, int intTotalProgress_)
            {
                this.name = name_;
                this.intCurrentProgress = intCurrentProgress_;
                this.intTotalProgress = intTotalProgress_;
            }
        }

        /// <summary>
        /// Signatures for the cross-thread callbacks; Control.Invoke and BeginInvoke run them on
        /// the thread that owns the form.
        /// </summary>
        private delegate void CopyError(frmMain.UIError err);

        private delegate void ProgressChanged(frmMain.UIProgress info);
    }
}
