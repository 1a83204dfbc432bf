/*
 * Tests two DeviceTest screens on the Windows Forms message loop. The Template2 test edits a copy
 * of Template.xlsx in a fresh temp folder, saves it and reopens it to check that the edits were
 * written. The WaitDlg test shows the dialog, changes its text and closes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DeviceTest.Tests
{
    public class ScreenTests
    {
        /// <summary>
        /// Labels and Values run in parallel: entry i is the name and value of grid row i in the
        /// template copy.
        /// </summary>
        static readonly string[] Labels =
        {
            "产品型号：", "产品编号：", "工作量程：", "绝缘电阻：", "精度等级：", "绝缘强度：", "检测温度：", "外观：", "工作温度：",
            "工作湿度：", "计量器具：", "计量器具等级：", "编号：", "证书编号：", "参考依据：", "检验人员", "审核人员",
        };

        static readonly string[] Values =
        {
            "VL3051", "SN20260001", "0~100kPa", "≥100MΩ", "0.1级", "500V 1min", "20℃", "合格", "-40~85℃",
            "≤95%RH", "压力控制器", "0.02级", "CPC6000-01", "ZS2026-001", "JJG 882-2019 压力变送器检定规程", "张三", "李四",
        };

        /// <summary>
        /// Pumps the message loop every 20 ms for up to 5 seconds so that the forms can handle
        /// their events, then fails the test if done still returns false.
        /// </summary>
        static void WaitFor(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 5000)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done());
        }

        /// <summary>
        /// The form is shown and its events pumped before the lookup, and Single throws unless
        /// exactly one DataGridView is a direct child.
        /// </summary>
        static DataGridView Grid(Template2 form)
        {
            form.Show();
            Application.DoEvents();
            return form.Controls.OfType<DataGridView>().Single();
        }

        static string[] Column(DataGridView grid, string name)
        {
            return grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[name].Value).ToArray();
        }

        [Fact]
        public void Template2EditsAndSavesTheTemplate()
        {
            // A new folder for each run keeps the save from touching the template in the build
            // folder.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string path = Path.Combine(dir, "Template.xlsx");
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Template.xlsx"), path);

            Template2 form = new Template2(dir, path);
            DataGridView grid = Grid(form);
            Assert.Equal(Labels, Column(grid, "name"));
            Assert.Equal(Values, Column(grid, "value"));

            grid.Rows[14].Cells["value"].Value = "GB/T 28474";
            grid.Rows[16].Cells["value"].Value = "王五";
            form.Controls.OfType<Button>().Single(b => b.Text == "保存并退出").PerformClick();
            Assert.True(form.IsDisposed);

            // A second form reads the saved file, so a match with expected shows that both edits
            // were written and the other values were kept.
            Template2 again = new Template2(dir, path);
            string[] expected = (string[])Values.Clone();
            expected[14] = "GB/T 28474";
            expected[16] = "王五";
            Assert.Equal(expected, Column(Grid(again), "value"));
            again.Close();
        }

        [Fact]
        public void WaitDlgShowsUpdatesAndCloses()
        {
            WaitDlg dlg = new WaitDlg("加载模板...");

            dlg.Wait_Start(dlg);
            WaitFor(() => dlg.Visible);
            Assert.Equal("加载模板...", dlg.label_gif.Text);
            dlg.Wait_UpdateContent("保存模板...");
            WaitFor(() => dlg.label_gif.Text == "保存模板...");
            // Unlike the earlier steps, hiding is asserted at once, without polling.
            dlg.Wait_End();
            Assert.False(dlg.Visible);
        }
    }
}
