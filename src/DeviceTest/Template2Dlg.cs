/*
 * Lets the user edit labelled fields of an Excel report template in a two-column grid and write
 * them back to the file. The constructor binds a name/value DataTable to the grid. loadTemplate
 * then scans the first worksheet for each label string in turn and records, for each match, the
 * grid row and the sheet cell just right of the label. Both save buttons copy each recorded row's
 * value back into its cell and save the workbook over mTemplatePath, using the workbook and sheet
 * kept open since loading. A WaitDlg is shown around loading and saving.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Spire.Xls;

namespace DeviceTest
{
    /// <summary>
    /// Links one grid row to the worksheet cell its value is written back to; row and col are
    /// zero-based indexes into the sheet's Rows and Columns arrays.
    /// </summary>
    public class Item
    {
        public DataRow dr;
        public int row;
        public int col;
    }

	public class Template2 : DevExpress.XtraEditors.XtraForm
	{
        DataTable mItemDataTable;
        public string mTemplatePath;
        private string mPrjPath;

        private Workbook mWorkbook;
        private Worksheet mSheet;

        /// <summary>
        /// Filled in order by loadTemplate; only the first mItemCount entries are set.
        /// </summary>
        private Item[] mItems;
        /// <summary>
        /// Also indexes the next label to look for in mItemName during the scan.
        /// </summary>
        private int mItemCount;

        private System.Windows.Forms.DataGridView ItemList;
        private System.Windows.Forms.DataGridViewTextBoxColumn name;
        private System.Windows.Forms.DataGridViewTextBoxColumn value;
        private DevExpress.XtraEditors.SimpleButton btnSave;
        private DevExpress.XtraEditors.SimpleButton btnSaveExit;
        private System.ComponentModel.IContainer components = null;

		public Template2(string prjPath, string templatePath)
		{
			InitializeComponent();
            mPrjPath = prjPath;
            mTemplatePath = templatePath;
            mItems = new Item[50];
            mItemCount = 0;
            
            // The column names match the grid columns' DataPropertyName, so once this is the
            // DataSource, edits in the value column land directly in these rows.
            mItemDataTable = new DataTable();
            mItemDataTable.Columns.Add("name", System.Type.GetType("System.String"));
            mItemDataTable.Columns.Add("value", System.Type.GetType("System.String"));
            ItemList.DataSource = mItemDataTable;
            ItemList.Columns[0].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            loadTemplate(templatePath);
        }

        /// <summary>
        /// Labels searched for, in this order; a cell matches when its text contains the label, so
        /// extra text around the label still counts.
        /// </summary>
        static String[] mItemName = 
        {
            "产品型号：",
            "产品编号：",
            "工作量程：",
            "绝缘电阻：",
            "精度等级：",
            "绝缘强度：",
            "检测温度：",
            "外观：",
            "工作温度：",
            "工作湿度：",
            "计量器具：",
            "计量器具等级：",
            "编号：",
            "证书编号：",
            "参考依据：",
            "检验人员",
            "审核人员",
        };

        /// <summary>
        /// Number of cells to step over along a row: the cell count of the merge range, or 1 when
        /// the cell is not merged. For example, a label merged over three columns gives 3, so the
        /// scan jumps past all three.
        /// </summary>
        int excelColumnsCount(CellRange mergeArea)
        {
            int result = 1;
            if(mergeArea != null)
            {
                result = mergeArea.Count;
            }
            return result;
        }

        private void loadTemplate(String path)
        {
            DataRow dr;

            // When the path is missing the user picks a replacement; cancelling returns with the
            // grid empty and no workbook loaded.
            if (!System.IO.File.Exists(path))
            {
                MessageBox.Show("模板不存在，请重新选择。");
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.InitialDirectory = mPrjPath;
                dialog.Filter = "文件|*.xlsx";
                dialog.RestoreDirectory = true;
                dialog.FilterIndex = 1;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    mTemplatePath = dialog.FileName;
                    path = mTemplatePath;
                }
                else
                {
                    return;
                }
            }


            WaitDlg WaitFrm = new WaitDlg("加载模板...");
            WaitFrm.Wait_Start(WaitFrm);

            try
            {
                mWorkbook = new Workbook();
                //加载Excel文件  
                mWorkbook.LoadFromFile(path);
                //获取第一个工作表  
                mSheet = mWorkbook.Worksheets[0];
                mItemDataTable.Rows.Clear();
                // Only the next label in mItemName is tested at each cell, so labels are found
                // only if they appear row by row, left to right, in array order.
                for (int r = 0; r < mSheet.Rows.Length; r++)
                {
                    for (int c = 0; c < mSheet.Columns.Length; )
                    {
                        String text = mSheet.Rows[r].Columns[c].Value;
                        // Advancing before the match test leaves c on the cell just after the
                        // label, which is the cell recorded and read as the value.
                        c += excelColumnsCount(mSheet.Rows[r].Columns[c].MergeArea);
                        if (text.Contains(mItemName[mItemCount]))
                        {
                            dr = mItemDataTable.NewRow();
                            mItems[mItemCount] = new Item();
                            mItems[mItemCount].dr = dr;
                            mItems[mItemCount].row = r;
                            mItems[mItemCount].col = c;
                            dr["name"] = mItemName[mItemCount];
                            dr["value"] = mSheet.Rows[r].Columns[c].Value;
                            mItemDataTable.Rows.Add(dr);
                            mItemCount++;
                            // Skip the value cell too, so it is not itself tested as a label.
                            c += excelColumnsCount(mSheet.Rows[r].Columns[c].MergeArea);
                        }
                    }
                }
                WaitFrm.Wait_End();
            }
            catch
            {
                // Any exception ends the scan without a message; rows added before it stay in the
                // grid.
                WaitFrm.Wait_End();
            }
            
        }

        /// <summary>
        /// Writes every recorded value into its cell and saves over mTemplatePath, keeping the
        /// dialog open. Values come from the bound DataRows, so they include the user's grid edits.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (!System.IO.File.Exists(mTemplatePath))
            {
                MessageBox.Show("模板不存在，请重新选择。");
                return;
            }
            WaitDlg WaitFrm = new WaitDlg("保存模板...");
            WaitFrm.Wait_Start(WaitFrm);

            try
            {
                for (int index = 0; index < mItemCount; index++ )
                {
                    mSheet.Rows[mItems[index].row].Columns[mItems[index].col].Value = mItems[index].dr["value"].ToString();
                }
                mWorkbook.SaveToFile(mTemplatePath);
                WaitFrm.Wait_End();
                MessageBox.Show("保存成功。");
            }
            catch
            {
                WaitFrm.Wait_End();
                MessageBox.Show("保存失败，请检查文件是否处于打开状态。");
            }
        }

        /// <summary>
        /// Same write-back as btnSave_Click, but closes the form on success instead of confirming;
        /// on failure the form stays open.
        /// </summary>
        private void btnSaveExit_Click(object sender, EventArgs e)
        {
            if (!System.IO.File.Exists(mTemplatePath))
            {
                MessageBox.Show("模板不存在，请重新选择。");
                return;
            }
            WaitDlg WaitFrm = new WaitDlg("保存模板...");
            WaitFrm.Wait_Start(WaitFrm);
            try
            {
                for (int index = 0; index < mItemCount; index++)
                {
                    mSheet.Rows[mItems[index].row].Columns[mItems[index].col].Value = mItems[index].dr["value"].ToString();
                }
                mWorkbook.SaveToFile(mTemplatePath);
                WaitFrm.Wait_End();
                Close();
            }
            catch
            {
                WaitFrm.Wait_End();
                MessageBox.Show("保存失败，请检查文件是否处于打开状态。");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ItemList forbids adding and deleting rows, so the grid only holds the rows loadTemplate
        /// created, and the name column is read-only, leaving only values editable.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Template2));
            this.ItemList = new System.Windows.Forms.DataGridView();
            this.name = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.value = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnSave = new DevExpress.XtraEditors.SimpleButton();
            this.btnSaveExit = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.ItemList)).BeginInit();
            this.SuspendLayout();
            // 
            // ItemList
            // 
            this.ItemList.AllowUserToAddRows = false;
            this.ItemList.AllowUserToDeleteRows = false;
            this.ItemList.AllowUserToResizeRows = false;
            this.ItemList.BackgroundColor = System.Drawing.Color.White;
            this.ItemList.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ItemList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.ItemList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.name,
            this.value});
            this.ItemList.Dock = System.Windows.Forms.DockStyle.Top;
            this.ItemList.GridColor = System.Drawing.SystemColors.ActiveCaption;
            this.ItemList.Location = new System.Drawing.Point(0, 0);
            this.ItemList.MultiSelect = false;
            this.ItemList.Name = "ItemList";
            this.ItemList.RowHeadersVisible = false;
            this.ItemList.RowHeadersWidth = 50;
            this.ItemList.RowTemplate.Height = 23;
            this.ItemList.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.ItemList.Size = new System.Drawing.Size(414, 504);
            this.ItemList.TabIndex = 192;
            this.ItemList.TabStop = false;
            // 
            // name
            // 
            this.name.DataPropertyName = "name";
            this.name.HeaderText = "";
            this.name.Name = "name";
            this.name.ReadOnly = true;
            this.name.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.name.Width = 120;
            // 
            // value
            // 
            this.value.DataPropertyName = "value";
            this.value.HeaderText = "";
            this.value.Name = "value";
            this.value.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.value.Width = 250;
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(121, 513);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(68, 26);
            this.btnSave.TabIndex = 232;
            this.btnSave.TabStop = false;
            this.btnSave.Text = "保存";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnSaveExit
            // 
            this.btnSaveExit.Location = new System.Drawing.Point(216, 513);
            this.btnSaveExit.Name = "btnSaveExit";
            this.btnSaveExit.Size = new System.Drawing.Size(68, 26);
            this.btnSaveExit.TabIndex = 233;
            this.btnSaveExit.TabStop = false;
            this.btnSaveExit.Text = "保存并退出";
            this.btnSaveExit.Click += new System.EventHandler(this.btnSaveExit_Click);
            // 
            // Template2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(414, 546);
            this.Controls.Add(this.btnSaveExit);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.ItemList);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(430, 585);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(430, 585);
            this.Name = "Template2";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "报告模板";
            ((System.ComponentModel.ISupportInitialize)(this.ItemList)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
