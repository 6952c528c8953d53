/*
 * Hosts log viewer windows as MDI children and keeps a list of them that drives workspace saving,
 * closing and which menu items are enabled. Viewers come from the new-viewer dialog, from files
 * dropped on the form, or from a .law workspace, an XML file whose singleViewer elements each hold
 * one viewer's configuration. Each viewer goes through AddInViewerList, which hooks its
 * FormClosing so it leaves the list again when closed. The language items switch the shared
 * ResourceManager culture and refresh the check marks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using LogAnalyzer.Globalization;
using LogAnalyzer.Controls;

namespace LogAnalyzer.Dialogs
{
  /// <summary>
  /// Main window and MDI container; menu texts come from resource names on
  /// LocalizedToolStripMenuItem, except the two language items and the "&amp;?" menu, which carry
  /// literal text.
  /// </summary>
  public class Main : Form
  {
    private MenuStrip menuMain;
    private LocalizedToolStripMenuItem fileToolStripMenuItem;
    private LocalizedToolStripMenuItem newViewerToolStripMenuItem;
		private ToolStripSeparator toolStripMenuItem2;
		private LocalizedToolStripMenuItem saveWorkspaceToolStripMenuItem;
		private LocalizedToolStripMenuItem loadWorkspaceToolStripMenuItem;
		private ToolStripSeparator toolStripMenuItem1;
		private LocalizedToolStripMenuItem exitToolStripMenuItem;
		private LocalizedToolStripMenuItem windowToolStripMenuItem;
		private LocalizedToolStripMenuItem toolStripMenuItem3;
		private LocalizedToolStripMenuItem aboutToolStripMenuItem;
		private LocalizedToolStripMenuItem tileverticallyToolStripMenuItem;
		private LocalizedToolStripMenuItem tilehorizontallyToolStripMenuItem;
		private LocalizedToolStripMenuItem cascadeToolStripMenuItem;
		private LocalizedToolStripMenuItem arrangeIconsToolStripMenuItem;
    private LocalizedToolStripMenuItem languageToolStripMenuItem;
    private ToolStripMenuItem italianoToolStripMenuItem;
    private ToolStripMenuItem englishToolStripMenuItem;
    private ToolStripSeparator toolStripMenuItem4;

    /// <summary>
    /// Variabile di progettazione necessaria.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

		/// <summary>
		/// Open viewers in the order they were added; saving writes them in this order, and its
		/// emptiness decides whether the save and layout items are enabled.
		/// </summary>
		private List<SingleViewer> _viewers;

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
      this.menuMain = new System.Windows.Forms.MenuStrip();
      this.fileToolStripMenuItem = new LogAnalyzer.Controls.LocalizedToolStripMenuItem();
      this.newViewerToolStripMenuItem = new LogAnalyzer.Controls.LocalizedToolStripMenuItem();
      this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
      this.saveWorkspaceToolStripMenuItem = new LogAnalyzer.Controls.LocalizedToolStripMenuItem();
      this.loadWorkspaceToolStripMenuItem = new LogAnalyzer.Controls.LocalizedToolStripMenuItem();
      this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
      this.exitToolStripMenuItem = new LogAnalyzer.Controls.LocalizedToolStripMenuItem();
      this.windowToolStripMenuItem = new LogAnalyzer.Controls.LocalizedToolStripMenuItem();
      this.languageToolStripMenuItem = new LogAnalyzer.Controls.LocalizedToolStripMenuItem();
      this.italianoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.englishToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
      this.tileverticallyToolStripMenuItem = new LogAnalyzer.Controls.LocalizedToolStripMenuItem();
      this.tilehorizontallyToolStripMenuItem = new LogAnalyzer.Controls.LocalizedToolStripMenuItem();
      this.cascadeToolStripMenuItem = new LogAnalyzer.Controls.LocalizedToolStripMenuItem();
      this.arrangeIconsToolStripMenuItem = new LogAnalyzer.Controls.LocalizedToolStripMenuItem();
      this.toolStripMenuItem3 = new LogAnalyzer.Controls.LocalizedToolStripMenuItem();
      this.aboutToolStripMenuItem = new LogAnalyzer.Controls.LocalizedToolStripMenuItem();
      this.menuMain.SuspendLayout();
      this.SuspendLayout();
      // 
      // menuMain
      // 
      this.menuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.windowToolStripMenuItem,
            this.toolStripMenuItem3});
      this.menuMain.Location = new System.Drawing.Point(0, 0);
      this.menuMain.MdiWindowListItem = this.windowToolStripMenuItem;
      this.menuMain.Name = "menuMain";
      this.menuMain.Size = new System.Drawing.Size(812, 24);
      this.menuMain.TabIndex = 1;
      // 
      // fileToolStripMenuItem
      // 
      this.fileToolStripMenuItem.Arguments = null;
      this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newViewerToolStripMenuItem,
            this.toolStripMenuItem2,
            this.saveWorkspaceToolStripMenuItem,
            this.loadWorkspaceToolStripMenuItem,
            this.toolStripMenuItem1,
            this.exitToolStripMenuItem});
      this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
      this.fileToolStripMenuItem.ResourceName = "MENU_FILE";
      this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
      this.fileToolStripMenuItem.Text = null;
      // 
      // newViewerToolStripMenuItem
      // 
      this.newViewerToolStripMenuItem.Arguments = null;
      this.newViewerToolStripMenuItem.Name = "newViewerToolStripMenuItem";
      this.newViewerToolStripMenuItem.ResourceName = "MENU_NEW_VIEWER";
      this.newViewerToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
      this.newViewerToolStripMenuItem.Text = null;
      this.newViewerToolStripMenuItem.Click += new System.EventHandler(this.newViewerToolStripMenuItem_Click);
      // 
      // toolStripMenuItem2
      // 
      this.toolStripMenuItem2.Name = "toolStripMenuItem2";
      this.toolStripMenuItem2.Size = new System.Drawing.Size(174, 6);
      // 
      // saveWorkspaceToolStripMenuItem
      // 
      this.saveWorkspaceToolStripMenuItem.Arguments = null;
      this.saveWorkspaceToolStripMenuItem.Enabled = false;
      this.saveWorkspaceToolStripMenuItem.Name = "saveWorkspaceToolStripMenuItem";
      this.saveWorkspaceToolStripMenuItem.ResourceName = "MENU_SAVE_WS";
      this.saveWorkspaceToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
      this.saveWorkspaceToolStripMenuItem.Text = null;
      this.saveWorkspaceToolStripMenuItem.Click += new System.EventHandler(this.saveWorkspaceToolStripMenuItem_Click);
      // 
      // loadWorkspaceToolStripMenuItem
      // 
      this.loadWorkspaceToolStripMenuItem.Arguments = null;
      this.loadWorkspaceToolStripMenuItem.Name = "loadWorkspaceToolStripMenuItem";
      this.loadWorkspaceToolStripMenuItem.ResourceName = "MENU_OPEN_WS";
      this.loadWorkspaceToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
      this.loadWorkspaceToolStripMenuItem.Text = null;
      this.loadWorkspaceToolStripMenuItem.Click += new System.EventHandler(this.loadWorkspaceToolStripMenuItem_Click);
      // 
      // toolStripMenuItem1
      // 
      this.toolStripMenuItem1.Name = "toolStripMenuItem1";
      this.toolStripMenuItem1.Size = new System.Drawing.Size(174, 6);
      // 
      // exitToolStripMenuItem
      // 
      this.exitToolStripMenuItem.Arguments = null;
      this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
      this.exitToolStripMenuItem.ResourceName = "MENU_EXIT";
      this.exitToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
      this.exitToolStripMenuItem.Text = null;
      this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
      // 
      // windowToolStripMenuItem
      // 
      this.windowToolStripMenuItem.Arguments = null;
      this.windowToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.languageToolStripMenuItem,
            this.toolStripMenuItem4,
            this.tileverticallyToolStripMenuItem,
            this.tilehorizontallyToolStripMenuItem,
            this.cascadeToolStripMenuItem,
            this.arrangeIconsToolStripMenuItem});
      this.windowToolStripMenuItem.Name = "windowToolStripMenuItem";
      this.windowToolStripMenuItem.ResourceName = "MENU_WINDOW";
      this.windowToolStripMenuItem.Size = new System.Drawing.Size(57, 20);
      this.windowToolStripMenuItem.Text = null;
      // 
      // languageToolStripMenuItem
      // 
      this.languageToolStripMenuItem.Arguments = null;
      this.languageToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.italianoToolStripMenuItem,
            this.englishToolStripMenuItem});
      this.languageToolStripMenuItem.Name = "languageToolStripMenuItem";
      this.languageToolStripMenuItem.ResourceName = "LANGUAGE";
      this.languageToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
      this.languageToolStripMenuItem.Text = null;
      // 
      // italianoToolStripMenuItem
      // 
      this.italianoToolStripMenuItem.Name = "italianoToolStripMenuItem";
      this.italianoToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
      this.italianoToolStripMenuItem.Text = "&Italiano";
      this.italianoToolStripMenuItem.Click += new System.EventHandler(this.italianoToolStripMenuItem_Click);
      // 
      // englishToolStripMenuItem
      // 
      this.englishToolStripMenuItem.Name = "englishToolStripMenuItem";
      this.englishToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
      this.englishToolStripMenuItem.Text = "&English";
      this.englishToolStripMenuItem.Click += new System.EventHandler(this.englishToolStripMenuItem_Click);
      // 
      // toolStripMenuItem4
      // 
      this.toolStripMenuItem4.Name = "toolStripMenuItem4";
      this.toolStripMenuItem4.Size = new System.Drawing.Size(156, 6);
      // 
      // tileverticallyToolStripMenuItem
      // 
      this.tileverticallyToolStripMenuItem.Arguments = null;
      this.tileverticallyToolStripMenuItem.Enabled = false;
      this.tileverticallyToolStripMenuItem.Name = "tileverticallyToolStripMenuItem";
      this.tileverticallyToolStripMenuItem.ResourceName = "MENU_TILE_VERTICALLY";
      this.tileverticallyToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
      this.tileverticallyToolStripMenuItem.Text = null;
      this.tileverticallyToolStripMenuItem.Click += new System.EventHandler(this.tileverticallyToolStripMenuItem_Click);
      // 
      // tilehorizontallyToolStripMenuItem
      // 
      this.tilehorizontallyToolStripMenuItem.Arguments = null;
      this.tilehorizontallyToolStripMenuItem.Enabled = false;
      this.tilehorizontallyToolStripMenuItem.Name = "tilehorizontallyToolStripMenuItem";
      this.tilehorizontallyToolStripMenuItem.ResourceName = "MENU_TILE_HORIZONTALLY";
      this.tilehorizontallyToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
      this.tilehorizontallyToolStripMenuItem.Text = null;
      this.tilehorizontallyToolStripMenuItem.Click += new System.EventHandler(this.tilehorizontallyToolStripMenuItem_Click);
      // 
      // cascadeToolStripMenuItem
      // 
      this.cascadeToolStripMenuItem.Arguments = null;
      this.cascadeToolStripMenuItem.Enabled = false;
      this.cascadeToolStripMenuItem.Name = "cascadeToolStripMenuItem";
      this.cascadeToolStripMenuItem.ResourceName = "MENU_CASCADE";
      this.cascadeToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
      this.cascadeToolStripMenuItem.Text = null;
      this.cascadeToolStripMenuItem.Click += new System.EventHandler(this.cascadeToolStripMenuItem_Click);
      // 
      // arrangeIconsToolStripMenuItem
      // 
      this.arrangeIconsToolStripMenuItem.Arguments = null;
      this.arrangeIconsToolStripMenuItem.Enabled = false;
      this.arrangeIconsToolStripMenuItem.Name = "arrangeIconsToolStripMenuItem";
      this.arrangeIconsToolStripMenuItem.ResourceName = "MENU_ARRANGE_ICONS";
      this.arrangeIconsToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
      this.arrangeIconsToolStripMenuItem.Text = null;
      this.arrangeIconsToolStripMenuItem.Click += new System.EventHandler(this.arrangeIconsToolStripMenuItem_Click);
      // 
      // toolStripMenuItem3
      // 
      this.toolStripMenuItem3.Arguments = null;
      this.toolStripMenuItem3.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
      this.toolStripMenuItem3.Name = "toolStripMenuItem3";
      this.toolStripMenuItem3.ResourceName = null;
      this.toolStripMenuItem3.Size = new System.Drawing.Size(24, 20);
      this.toolStripMenuItem3.Text = "&?";
      // 
      // aboutToolStripMenuItem
      // 
      this.aboutToolStripMenuItem.Arguments = null;
      this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
      this.aboutToolStripMenuItem.ResourceName = "MENU_ABOUT";
      this.aboutToolStripMenuItem.Size = new System.Drawing.Size(126, 22);
      this.aboutToolStripMenuItem.Text = null;
      this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
      // 
      // Main
      // 
      this.AllowDrop = true;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(812, 492);
      this.Controls.Add(this.menuMain);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.IsMdiContainer = true;
      this.MainMenuStrip = this.menuMain;
      this.Name = "Main";
      this.Text = "Log Analyzer";
      this.Load += new System.EventHandler(this.Main_Load);
      this.DragDrop += new System.Windows.Forms.DragEventHandler(this.Main_DragDrop);
      this.DragEnter += new System.Windows.Forms.DragEventHandler(this.Main_DragEnter);
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Main_FormClosing);
      this.menuMain.ResumeLayout(false);
      this.menuMain.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    /// <summary>
    /// The list is created after InitializeComponent, so no handler that reads _viewers may run
    /// during component setup.
    /// </summary>
    public Main()
    {
      InitializeComponent();
      _viewers = new List<SingleViewer>();
    }

    private void Main_Load(object sender, EventArgs e)
    {
      CheckCurrentLanguage();
    }

    /// <summary>
    /// Always closes index 0: each Close raises that viewer's FormClosing, which
    /// SingleViewer_FormClosing handles by removing it from _viewers, so the next viewer moves to
    /// index 0; the loop runs once per viewer counted at the start.
    /// </summary>
    private void Main_FormClosing(object sender, FormClosingEventArgs e)
    {
      for (int i = _viewers.Count - 1; i >= 0; i--)
        _viewers[0].Close();
    }

    #region event handlers of Menu

    #region File

    private void newViewerToolStripMenuItem_Click(object sender, EventArgs e)
    {
      NewViewer();
    }

    private void saveWorkspaceToolStripMenuItem_Click(object sender, EventArgs e)
    {
      using(SaveFileDialog dlg = new SaveFileDialog())
      {
        dlg.CheckPathExists = true;
        dlg.DefaultExt = "law";
        dlg.Filter = ResourceManager.Current.GetString("DLG_WS_LAW_FILE_DESC")+" (*.law)|*.law";
        dlg.OverwritePrompt = true;
        dlg.Title = ResourceManager.Current.GetString("DLG_WS_SAVE_TITLE");

        if (dlg.ShowDialog() == DialogResult.OK)
        {
          string destFile = dlg.FileName;
          // An existing file is deleted before the new document is written in its place.
          if (File.Exists(destFile))
            File.Delete(destFile);

	        XmlDocument doc = new XmlDocument();
	        doc.LoadXml("<?xml version=\"1.0\"?><logAnalyzer></logAnalyzer>");
	
          XmlNode n;
	        // Each viewer fills its own singleViewer element through SaveConfig, and the element
	        // is appended under the root; with no viewers the file holds only the empty root.
	        foreach(SingleViewer v in _viewers)
	        {
		        n  = doc.CreateElement("singleViewer");
		        v.SaveConfig(n);
		        doc.SelectSingleNode("/logAnalyzer").AppendChild(n);
	        }

          doc.Save(destFile);
        }
      }
    }

    private void loadWorkspaceToolStripMenuItem_Click(object sender, EventArgs e)
    {
      using (OpenFileDialog dlg = new OpenFileDialog())
      {
        dlg.CheckFileExists = true;
        dlg.Filter = ResourceManager.Current.GetString("DLG_WS_LAW_FILE_DESC")+" (*.law)|*.law";
        dlg.Multiselect = false;
        dlg.Title = ResourceManager.Current.GetString("DLG_WS_OPEN_TITLE");
        if (dlg.ShowDialog() == DialogResult.OK)
          LoadWorkSpace(dlg.FileName);
      }
    }

		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}
    #endregion

    #region Help
    private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
    {
      using (About dlg = new About())
        dlg.ShowDialog();
    }
    #endregion

    #region Windows

		private void tileverticallyToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.LayoutMdi(MdiLayout.TileVertical);
		}

		private void tilehorizontallyToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.LayoutMdi(MdiLayout.TileHorizontal);
		}

		private void cascadeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.LayoutMdi(MdiLayout.Cascade);
		}

		private void arrangeIconsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.LayoutMdi(MdiLayout.ArrangeIcons);
		}

    private void italianoToolStripMenuItem_Click(object sender, EventArgs e)
    {
      SetNewUILanguage("IT");
    }

    private void englishToolStripMenuItem_Click(object sender, EventArgs e)
    {
      SetNewUILanguage("EN");
    }
    #endregion
    #endregion

    #region methods

    /// <summary>
    /// The same dialog is shown again until it returns OK with a non-empty grabber type; Cancel or
    /// any other result leaves without creating a viewer.
    /// </summary>
    private void NewViewer()
    {
      using (NewViewer dlg = new NewViewer())
      {
        string grabber = null;
        while (grabber == null || grabber.Length == 0)
        {
	        DialogResult r = dlg.ShowDialog();
	        if (r == DialogResult.OK)
	        {
		        grabber = dlg.SelectedGrabberType; 
        
		        if (string.IsNullOrEmpty(grabber))
			        MessageBox.Show(ResourceManager.Current.GetString("SELECT_GRABBER_PROMPT"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
	        }
          else
            return;
        }

        CreateNewViewer(grabber, null);
      }
    }

    /// <summary>
    /// grabber is an assembly-qualified or namespace-qualified type name resolved with
    /// Type.GetType; an unresolved name returns silently. The instance must derive from
    /// GrabberBase, or the cast throws.
    /// </summary>
    private void CreateNewViewer(string grabber, string fileGrabberFileName)
    {
	    Type t = Type.GetType(grabber); // LogAnalyzer.Grabbers.FileGrabber
	    if (t == null)
		    return;
	    
	    Grabbers.GrabberBase g = (Grabbers.GrabberBase)(Activator.CreateInstance(t));
	    // The file or folder name is put into Config before ShowConfigDialog runs, so it is
	    // already there when the configuration dialog opens; dropped files use this, the menu path
	    // passes null.
	    if (!string.IsNullOrEmpty(fileGrabberFileName))
		    g.Config.Add("fileGrabber.fileName", fileGrabberFileName);

	    DialogResult dr = g.ShowConfigDialog();
	    // Only an OK from the grabber's own configuration dialog creates, registers and shows a
	    // viewer.
	    if (dr == DialogResult.OK)
	    {
		    SingleViewer v = new SingleViewer(g, this);
		    AddInViewerList(v);
		    v.Show();
	    }
    }

    private void LoadWorkSpace(string sourceFile)
    {
	    XmlDocument doc = new XmlDocument();
	    // With no resolver, external entities and DTDs referenced by the workspace file are not
	    // fetched.
	    doc.XmlResolver = null;
      try
      {
	      doc.Load(sourceFile);
        // The file is parsed before asking, so a malformed file fails here and no viewer is
        // closed; answering No keeps the open viewers, and the loaded ones are added beside them.
        if ((_viewers != null) && (_viewers.Count > 0))
          if (MessageBox.Show(ResourceManager.Current.GetString("CLOSE_OPENED_VIEWERS_ASK"), this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
          {
            // Closing removes each viewer from _viewers through its FormClosing handler, so the
            // loop runs over a copy of the list.
            SingleViewer[] v = _viewers.ToArray();
            foreach(SingleViewer x in v)
              x.Close();
          }


	      foreach (XmlNode xn in doc.SelectNodes("/logAnalyzer/singleViewer"))
	      {
		      // The viewer starts without a grabber; LoadConfig receives the saved element to
		      // restore its settings.
		      SingleViewer v = new SingleViewer(null, this);
		      v.LoadConfig(xn);
		      AddInViewerList(v);
		      v.Show();
	      }
      }
      catch(Exception ex)
      {
        // Any failure while loading or building viewers ends the load here; viewers created before
        // the failure stay open.
        MessageBox.Show("Cannot load workspace file!\r\n\r\n"+ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }
		

    /// <summary>
    /// Each added viewer enables the save and layout items; RemoveFromViewerList disables them
    /// again when the last one leaves.
    /// </summary>
    private void AddInViewerList(SingleViewer v)
    {
	    _viewers.Add(v);
	    v.FormClosing += SingleViewer_FormClosing;

	    saveWorkspaceToolStripMenuItem.Enabled = true;
	    tilehorizontallyToolStripMenuItem.Enabled = true;
	    tileverticallyToolStripMenuItem.Enabled = true;
	    cascadeToolStripMenuItem.Enabled = true;
	    arrangeIconsToolStripMenuItem.Enabled = true;
    }

    private void RemoveFromViewerList(SingleViewer v)
    {
      lock (_viewers)
      {
        if (_viewers.Contains(v))
          _viewers.Remove(v);

        if (_viewers.Count == 0)
        {
          saveWorkspaceToolStripMenuItem.Enabled = false;
          tilehorizontallyToolStripMenuItem.Enabled = false;
          tileverticallyToolStripMenuItem.Enabled = false;
          cascadeToolStripMenuItem.Enabled = false;
          arrangeIconsToolStripMenuItem.Enabled = false;
        }
      }
    }
    #endregion

    #region event handlers

    private void SingleViewer_FormClosing(object sender, FormClosingEventArgs e)
    {
      SingleViewer v = (SingleViewer)sender;
      RemoveFromViewerList(v);
    }

    /// <summary>
    /// "IT" and "EN" become neutral cultures; the check marks are refreshed from
    /// ResourceManager.Current, which is rebuilt with the new culture.
    /// </summary>
    private void SetNewUILanguage(string language)
    {
      LogAnalyzer.Globalization.ResourceManager.SetCulture(language);
      this.Invalidate();
      CheckCurrentLanguage();
    }

    /// <summary>
    /// Any language other than Italian or English leaves both check marks as they were.
    /// </summary>
    private void CheckCurrentLanguage()
    {
      switch (LogAnalyzer.Globalization.ResourceManager.Current.Culture.TwoLetterISOLanguageName.ToUpper())
      {
        case "IT":
          italianoToolStripMenuItem.Checked = true;
          englishToolStripMenuItem.Checked = false;
          break;
        case "EN":
          italianoToolStripMenuItem.Checked = false;
          englishToolStripMenuItem.Checked = true;
          break;
      }
    }

    #endregion

    private void Main_DragEnter(object sender, DragEventArgs e)
    {
      // Only file drops are accepted, as a copy, so the source keeps its files.
      if (e.Data.GetDataPresent(DataFormats.FileDrop))
        e.Effect = DragDropEffects.Copy;
      else
        e.Effect = DragDropEffects.None;
    }

    private void Main_DragDrop(object sender, DragEventArgs e)
    {
      string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
      this.LoadFiles(files);
    }

    /// <summary>
    /// Shared by drag-and-drop; names shorter than four characters are skipped. The extension match
    /// is exact, so "app.LOG" reaches the default branch and a warning.
    /// </summary>
    internal void LoadFiles(string[] files)
    {
      foreach (string file in files)
      {
        if (file.Length < 4)
          continue;

        string ext = new FileInfo(file).Extension;

        switch (ext)
        {
          // A workspace file loads and ends the loop, so files dropped after it are not processed.
          case ".law":
            this.LoadWorkSpace(file);
            return;
          // A name with no extension opens a file viewer only if it is an existing folder; for
          // example "C:\logs" is passed as the file name, and anything else is skipped.
          case "":
            if (!Directory.Exists(file)) continue;
            CreateNewViewer("LogAnalyzer.Grabbers.FileGrabber", file);
            break;
          case ".txt":
          case ".log":
            this.CreateNewViewer("LogAnalyzer.Grabbers.FileGrabber", file);
            break;
          default:
            MessageBox.Show(ResourceManager.Current.GetString("UNKNOWN_EXTENSION") + " (" + ext + ")", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            break;
        }

      }
    }
  }
}
