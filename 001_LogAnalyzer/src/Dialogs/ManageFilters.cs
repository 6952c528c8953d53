using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LogAnalyzer.Controls;
using LogAnalyzer.Globalization;

namespace LogAnalyzer.Dialogs
{
	/// <summary>
	/// Provides UI to add and remove LogTrace filters
	/// </summary>
	public class ManageFilters : Form
	{
		private IContainer		components = null;
		private ListBox			lstFilters;
		private LocalizedButton	btnAdd;
		private LocalizedButton	btnRemove;
		private LocalizedButton	btnMoveUp;
		private LocalizedButton	btnMoveDown;
		private PropertyGrid	propFilter;
		private LocalizedButton	btnCancel;
		private LocalizedButton	btnOk;

		private List<FilterBase>	_filters;
		private System.Type	_filterType;

		/// <summary>
		/// returns filters which have been modified
		/// </summary>
		public FilterBase[] ModifiedFilters
		{
			get { return _filters.ToArray(); }
		}

		public ManageFilters(FilterBase[] filters) : base()
		{
			InitializeComponent();

			// initialize filters
			_filters			= new List<FilterBase>();
			// The runtime element type of the array, not FilterBase, decides the dialog title and
			// which filter type Add creates. A DisplayFilter[] passed as FilterBase[] gives
			// DisplayFilter.
			_filterType		= filters.GetType().GetElementType();

			// Any other type keeps the designer title "Manage filters".
			switch (_filterType.ToString())
			{
				case "LogAnalyzer.DisplayFilter":
					this.Text = ResourceManager.Current.GetString("MANAGE_DISPLAY_FILTERS");
					break;
				case "LogAnalyzer.GrabFilter":
					this.Text = ResourceManager.Current.GetString("MANAGE_GRABBER_FILTERS");
					break;
				default:
					break;
			}
			if (filters != null)
			{
				// clone the passed filters, do not modify them here
				FilterBase[] cloned	= new FilterBase[filters.Length];
				for (int i = 0; i < filters.Length; i++)
				cloned[i] = filters[i].Clone();
				_filters.AddRange(cloned);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.lstFilters = new ListBox();
			this.btnAdd = new LocalizedButton();
			this.btnRemove = new LocalizedButton();
			this.btnMoveUp = new LocalizedButton();
			this.btnMoveDown = new LocalizedButton();
			this.propFilter = new PropertyGrid();
			this.btnCancel = new LocalizedButton();
			this.btnOk = new LocalizedButton();
			this.SuspendLayout();
			// 
			// lstFilters
			// 
			this.lstFilters.Font = new Font("Courier New", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.lstFilters.FormattingEnabled = true;
			this.lstFilters.IntegralHeight = false;
			this.lstFilters.ItemHeight = 14;
			this.lstFilters.Location = new Point(9, 12);
			this.lstFilters.Name = "lstFilters";
			this.lstFilters.Size = new Size(262, 194);
			this.lstFilters.TabIndex = 0;
			this.lstFilters.SelectedIndexChanged += new System.EventHandler(this.lstFilters_SelectedIndexChanged);
			// 
			// btnAdd
			// 
			this.btnAdd.Arguments = null;
			this.btnAdd.Location = new Point(9, 212);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.ResourceName = "BTN_ADD";
			this.btnAdd.Size = new Size(75, 23);
			this.btnAdd.TabIndex = 1;
			this.btnAdd.Text = "";
			this.btnAdd.UseVisualStyleBackColor = true;
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// btnRemove
			// 
			this.btnRemove.Arguments = null;
			this.btnRemove.Location = new Point(87, 212);
			this.btnRemove.Name = "btnRemove";
			this.btnRemove.ResourceName = "BTN_REMOVE";
			this.btnRemove.Size = new Size(75, 23);
			this.btnRemove.TabIndex = 2;
			this.btnRemove.Text = "";
			this.btnRemove.UseVisualStyleBackColor = true;
			this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
			// 
			// btnMoveUp
			// 
			this.btnMoveUp.Arguments = null;
			this.btnMoveUp.Location = new Point(272, 62);
			this.btnMoveUp.Name = "btnMoveUp";
			this.btnMoveUp.ResourceName = "BTN_MOVE_UP";
			this.btnMoveUp.Size = new Size(55, 42);
			this.btnMoveUp.TabIndex = 3;
			this.btnMoveUp.Text = "";
			this.btnMoveUp.UseVisualStyleBackColor = true;
			this.btnMoveUp.Click += new System.EventHandler(this.btnMoveUp_Click);
			// 
			// btnMoveDown
			// 
			this.btnMoveDown.Arguments = null;
			this.btnMoveDown.Location = new Point(272, 113);
			this.btnMoveDown.Name = "btnMoveDown";
			this.btnMoveDown.ResourceName = "BTN_MOVE_DOWN";
			this.btnMoveDown.Size = new Size(55, 42);
			this.btnMoveDown.TabIndex = 4;
			this.btnMoveDown.Text = "";
			this.btnMoveDown.UseVisualStyleBackColor = true;
			this.btnMoveDown.Click += new System.EventHandler(this.btnMoveDown_Click);
			// 
			// propFilter
			// 
			this.propFilter.Location = new Point(338, 12);
			this.propFilter.Name = "propFilter";
			this.propFilter.Size = new Size(286, 223);
			this.propFilter.TabIndex = 5;
			this.propFilter.ToolbarVisible = false;
			this.propFilter.PropertyValueChanged += new PropertyValueChangedEventHandler(this.propFilter_PropertyValueChanged);
			// 
			// btnCancel
			// 
			this.btnCancel.Arguments = null;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(462, 244);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.ResourceName = "BTN_CANCEL";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 6;
			this.btnCancel.Text = "";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOk
			// 
			this.btnOk.Arguments = null;
			this.btnOk.Location = new Point(543, 244);
			this.btnOk.Name = "btnOk";
			this.btnOk.ResourceName = "BTN_OK";
			this.btnOk.Size = new Size(75, 23);
			this.btnOk.TabIndex = 7;
			this.btnOk.Text = "";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// ManageFilters
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(634, 276);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.propFilter);
			this.Controls.Add(this.btnMoveDown);
			this.Controls.Add(this.btnMoveUp);
			this.Controls.Add(this.btnRemove);
			this.Controls.Add(this.btnAdd);
			this.Controls.Add(this.lstFilters);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ManageFilters";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Manage filters";
			this.Load += new System.EventHandler(this.ManageFilters_Load);
			this.ResumeLayout(false);
		}

		#endregion

		/// <summary>
		/// Clears and populates the filter list box based on filters
		/// </summary>
		private void ShowFilters()
		{
			lstFilters.Items.Clear();
			// Rebuilding the items drops the selection. Clearing the grid keeps it from showing a
			// removed filter, and callers must reselect.
			propFilter.SelectedObject = null;

			// list all filters
			int i = 0;

			foreach (FilterBase filter in _filters)
			{
				i++;
				lstFilters.Items.Add(string.Format("{0}: {1}", i, filter));
			}
		}

		//---------------------------------------------------------------------
		#region UI Events

		/// <summary>
		/// gets property grid to select object upon filter selection
		/// </summary>
		private void lstFilters_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (lstFilters.SelectedIndex == -1)
			{
				propFilter.SelectedObject = null;
				return;
			}

			// The list rows mirror _filters one to one and in order, so the selected row index is
			// also the filter index.
			propFilter.SelectedObject = _filters[lstFilters.SelectedIndex];
		}

		/// <summary>
		/// initialize the filter list box upon loading
		/// </summary>
		private void ManageFilters_Load(object sender, System.EventArgs e)
		{
			ShowFilters();
		}

		/// <summary>
		/// Add a new filter and make it selected
		/// </summary>
		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			// _filterType must derive from FilterBase and have a public parameterless constructor.
			_filters.Add((FilterBase)System.Activator.CreateInstance(_filterType));
			ShowFilters();
			// Selecting the new last row loads it into the grid through SelectedIndexChanged.
			lstFilters.SelectedIndex = _filters.Count - 1;
			propFilter.Focus();
		}

		/// <summary>
		/// remove selected filter
		/// </summary>
		private void btnRemove_Click(object sender, System.EventArgs e)
		{
			// abort if no filter selected
			int selection = lstFilters.SelectedIndex;
			if (selection == -1)
			return;

			// eliminate item
			_filters.RemoveAt(lstFilters.SelectedIndex);
			// Example: removing row 2 of 3 leaves 2 rows, so row 1 is selected. Removing the only
			// row sets -1, leaving nothing selected.
			ShowFilters();

			// select last selected item if there is still one in list
			if (selection < lstFilters.Items.Count)
			{
				// select same index again if there is still an item at this position
				lstFilters.SelectedIndex = selection;
			}
			else if (selection == lstFilters.Items.Count)
			{
				// select previous item if deleted item was the last item
				lstFilters.SelectedIndex = selection-1;
			}
		}

		/// <summary>
		/// make selected Filter a more importart filter i.e. give it
		/// a bigger filter weight
		/// </summary>
		private void btnMoveUp_Click(object sender, System.EventArgs e)
		{
			int selection = lstFilters.SelectedIndex;

			if (selection > 0 && selection < lstFilters.Items.Count)
			{
				// move selected item one position to the front
				FilterBase filter	= _filters[selection];
				_filters.RemoveAt(selection);
				// Example: with A,B,C and B selected, the list becomes B,A,C and row 0 is
				// selected.
				_filters.Insert(selection-1, filter);

				// Update View
				ShowFilters();
				lstFilters.SelectedIndex = selection-1;
			} // else: Item at position zero can't move up
		}

		/// <summary>
		/// move the currently selected filter more at the end of the filter list
		/// </summary>
		private void btnMoveDown_Click(object sender, System.EventArgs e)
		{
			int selection = lstFilters.SelectedIndex;

			if (selection > -1 && selection < (lstFilters.Items.Count-1))
			{
				// move selected item one position to the back
				FilterBase filter	= _filters[selection];
				_filters.RemoveAt(selection);
				_filters.Insert(selection+1, filter);

				// Update View
				ShowFilters();
				lstFilters.SelectedIndex = selection+1;
			} // else: Item at last position can't move down
		}

		/// <summary>
		/// don't take over filter changes to _filter
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Only clones were edited, so the callers' filters stay unchanged.
			this.DialogResult = DialogResult.Cancel;
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// event which is raised when a property of a filter changes
		/// </summary>
		private void propFilter_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
			int saveIndex = lstFilters.SelectedIndex;
			// A row's text comes from the filter's ToString, which may depend on the edited
			// property. The rebuild clears the selection, so it is restored.
			ShowFilters();
			lstFilters.SelectedIndex = saveIndex;
		}

		#endregion
	}
}
