/*
 * Loads GAR objects flagged by the index into m_AllGars, filters them by status and level into
 * errorListControl1, shows details of the selected object, and can recheck statuses. Each of the
 * three load menu items fills m_AllGars from a different source: every area id up to AreasCount,
 * or the 4-byte ids in houseerrors.ids or roomerrors.ids in the index base directory. Each load
 * then stores its error and warning counts and reapplies the filter. The long loops update the
 * progress bar and call Application.DoEvents every 256 items, which is how the Stop button can set
 * m_Stop mid-run. Recalculation compares its new counts with the stored ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;

using Dratalix.Address.Internal;

namespace Dratalix.Address.Gui
{
	/// <summary>
	/// Элемент управления оценки ошибок статических объектов
	/// </summary>
	public partial class ErrorsControl : UserControl
	{
		/// <summary>
		/// In designer mode the control stops after layout, so the toolbar defaults below apply
		/// only at run time.
		/// </summary>
		public ErrorsControl()
		{
			this.InitializeComponent();
			
			if (this.DesignMode) 
				return;

			this.tsbStop.Visible = false;
			this.tsbProgress.Visible = false;
			tsbTyps.SelectedIndex = 0;
			tsbLevel.SelectedIndex = 0;
		}

		/// <summary>
		/// m_Stop is set by the Stop button and read by the loops between DoEvents calls. m_Errors
		/// and m_Warnings hold the counts of the last load for the difference shown after
		/// recalculation.
		/// </summary>
		bool m_Stop = false;
		int m_Errors;
		int m_Warnings;

		/// <summary>
		/// All objects of the last load; the filters read from this list and do not change it.
		/// </summary>
		List<GarObject> m_AllGars = new List<GarObject>();

		void городаТерриторииУлицыToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (GarHelper.GarIndex == null)
			{
				MessageBox.Show("Индекс ГАР не открыт");
				return;
			}
			int total = GarHelper.GarIndex.AreasCount;
			tsbProgress.Visible = true;
			tsbStop.Visible = true;
			this.tsbProgress.Value = 0;
			this.tsbProgress.Maximum = total;
			m_Stop = false;
			m_AllGars.Clear();
			int errors = 0;
			int warns = 0;
			int oks = 0;
			// Area ids run from 1 to AreasCount inclusive. Ids with Unknoun status or no object
			// are skipped but still count toward the total used in the percentages.
			for (int i = 1; i <= total; i++)
			{
				if (m_Stop)
					break;
				// (i & 0xff) == 0 holds once every 256 ids (256, 512, 768, ...), which limits
				// progress updates and DoEvents calls.
				if ((i & 0xff) == 0)
				{
					this.tsbProgress.Value = i;
					tsbMsg.Text = string.Format("{0} ({1}%) errors, {2} ({3}%) warns, {4} ok2 in {5} objects", errors, errors * 100 / i, warns, warns * 100 / i, oks, i);
					Application.DoEvents();
				}
				GarStatus st = GarHelper.GarIndex.GetStatus(i);
				if (st == GarStatus.Unknoun)
					continue;
				GarObject obj = AddressService.GetObject(string.Format("a{0}", i));
				if (obj == null)
					continue;
				m_AllGars.Add(obj);
				// Any status other than Error and Ok2 is counted as a warning.
				if (st == GarStatus.Error)
					errors++;
				else if (st == GarStatus.Ok2)
					oks++;
				else
					warns++;
			}
			// The final percentages divide by total, so 50 errors among 1000 areas shows 5%.
			if (total > 0)
				tsbMsg.Text = string.Format("{0} ({1}%) errors, {2} ({3}%) warns, {4} ok2 in {5} objects", errors, errors * 100 / total, warns, warns * 100 / total, oks, total);
			else
				tsbMsg.Text = "нет объектов";
			this.tsbProgress.Visible = false;
			tsbStop.Visible = false;
			m_Errors = errors;
			m_Warnings = warns;
			tsbTyps_SelectedIndexChanged(null, null);
		}

		void домаИУчасткиToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (GarHelper.GarIndex == null)
			{
				MessageBox.Show("Индекс ГАР не открыт");
				return;
			}
			// The file is read as consecutive 4-byte integers: size is its length divided by 4, so
			// 1 to 3 trailing bytes are ignored, and a missing file gives size 0 and the empty
			// message.
			string fileout = Path.Combine(GarHelper.GarIndex.BaseDir, "houseerrors.ids");
			byte[] errids = null;
			if (File.Exists(fileout))
				errids = File.ReadAllBytes(fileout);
			int size = (errids == null ? 0 : errids.Length / 4);
			tsbProgress.Visible = true;
			tsbStop.Visible = true;
			this.tsbProgress.Value = 0;
			this.tsbProgress.Maximum = size;
			this.m_Stop = false;
			this.m_AllGars.Clear();
			int errs = 0;
			int warns = 0;
			int oks = 0;
			for (int ii = 0, jj = 0; ii < size; ii++, jj += 4)
			{
				if (m_Stop)
					break;
				if ((ii & 0xff) == 0)
				{
					this.tsbProgress.Value = ii;
					tsbMsg.Text = string.Format("{0} ошибок", ii);
					Application.DoEvents();
				}
				// jj grows by 4 together with ii, so it is always the byte offset of the ii-th id.
				int hs = BitConverter.ToInt32(errids, jj);
				GarStatus st = GarHelper.GarIndex.GetHouseStatus(hs);
				if (st == GarStatus.Unknoun)
					continue;
				GarObject obj = AddressService.GetObject(string.Format("h{0}", hs));
				if (obj == null)
					continue;
				m_AllGars.Add(obj);
				if (st == GarStatus.Error)
					errs++;
				else if (st == GarStatus.Ok2)
					oks++;
				else
					warns++;
			}
			// The summary shows the number of ids in the file, not the number added to m_AllGars,
			// against HousesCount.
			if (size > 0)
				tsbMsg.Text = string.Format("{0} ошибок в {1} объектах", size, GarHelper.GarIndex.HousesCount);
			else
				tsbMsg.Text = "нет ошибочных объектов";
			this.tsbProgress.Visible = false;
			tsbStop.Visible = false;
			this.m_Errors = errs;
			this.m_Warnings = warns;
			tsbTyps_SelectedIndexChanged(null, null);
		}

		void помещенияToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (GarHelper.GarIndex == null)
			{
				MessageBox.Show("Индекс ГАР не открыт");
				return;
			}
			string fileout = Path.Combine(GarHelper.GarIndex.BaseDir, "roomerrors.ids");
			byte[] errids = null;
			if (File.Exists(fileout))
				errids = File.ReadAllBytes(fileout);
			int size = (errids == null ? 0 : errids.Length / 4);
			tsbProgress.Visible = true;
			this.tsbStop.Visible = true;
			this.tsbProgress.Value = 0;
			this.tsbProgress.Maximum = size;
			this.m_Stop = false;
			this.m_AllGars.Clear();
			int errs = 0;
			int warns = 0;
			for (int ii = 0, jj = 0; ii < size; ii++, jj += 4)
			{
				if (m_Stop)
					break;
				if ((ii & 0xff) == 0)
				{
					this.tsbProgress.Value = ii;
					tsbMsg.Text = string.Format("{0} ошибок", ii);
					Application.DoEvents();
				}
				int hs = BitConverter.ToInt32(errids, jj);
				// Room ids are not checked against a status, so every id whose object exists is
				// added.
				GarObject obj = AddressService.GetObject(string.Format("r{0}", hs));
				if (obj == null)
					continue;
				m_AllGars.Add(obj);
			}
			if (size > 0)
				tsbMsg.Text = string.Format("{0} ошибок в {1} объектах", size, GarHelper.GarIndex.RoomsCount);
			else
				tsbMsg.Text = "нет ошибочных объектов";
			this.tsbProgress.Visible = false;
			tsbStop.Visible = false;
			// No status counts are kept for rooms, so both stored counts are set to 0 here.
			this.m_Errors = errs;
			this.m_Warnings = warns;
			tsbTyps_SelectedIndexChanged(null, null);
		}

		public event EventHandler GotoObj;

		/// <summary>
		/// The selected object is passed as the sender of GotoObj.
		/// </summary>
		void tsbGoto_Click(object sender, EventArgs e)
		{
			if (GotoObj != null && errorListControl1.Current != null)
				GotoObj(errorListControl1.Current, e);
		}

		void tsbMsg_Click(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Shows the OutInfo text of the selected object, or empties the box when nothing is
		/// selected.
		/// </summary>
		void errorListControl1_CurrentChanged(object sender, EventArgs e)
		{
			GarObject obj = errorListControl1.Current;
			if (obj == null)
			{
				this.richTextBox1.Text = null;
				return;
			}
			StringBuilder tmp = new StringBuilder();
			obj.OutInfo(tmp, true);
			this.richTextBox1.Text = tmp.ToString();
		}

		void tsbStop_Click(object sender, EventArgs e)
		{
			this.m_Stop = true;
		}

		/// <summary>
		/// Formats a difference with an explicit sign: 3 gives "+3", 0 gives "+0", -2 gives "-2".
		/// </summary>
		string _outWithSign(int v)
		{
			if (v < 0)
				return v.ToString();
			return "+" + v.ToString();
		}

		void tsbProcess_Click(object sender, EventArgs e)
		{
			// Recalculation works on the list errorListControl1 currently holds, which may be a
			// filtered subset of m_AllGars.
			List<GarObject> gars = errorListControl1.Target;
			if (gars.Count == 0)
				return;
			tsbProgress.Visible = true;
			tsbStop.Visible = true;
			tsbProgress.Value = 0;
			this.tsbProgress.Maximum = gars.Count;
			this.m_Stop = false;
			int errors = 0;
			int warns = 0;
			int oks = 0;
			for (int i = 0; i < gars.Count; i++)
			{
				if (m_Stop)
					break;
				if ((i & 0xff) == 0)
				{
					this.tsbProgress.Value = i;
					// Dividing by i+1 avoids a zero divisor on the first pass.
					tsbMsg.Text = string.Format("{0} ({1}%) errors, {2} ({3}%) warns, {4} ok2 in {5} objects", errors, errors * 100 / (i+1), warns, warns * 100 / (i+1), oks, i+1);
					Application.DoEvents();
				}
				GarObject obj = gars[i];
				// House, estate and room objects get their status from
				// NumberAnalyzer.RecalcStatus. Other levels are rerun through a new NameAnalyzer,
				// and an exception from it marks the object as Error.
				if (obj.Level == GarLevel.House || obj.Level == GarLevel.Estate || obj.Level == GarLevel.Room)
					obj.Status = NumberAnalyzer.RecalcStatus(obj);
				else
				{
					NameAnalyzer na = new NameAnalyzer();
					try { na.ProcessEx(obj); }
					catch (Exception) { na.Status = GarStatus.Error; }
					obj.Status = na.Status;
				}
			    if (obj.Status == GarStatus.Error)
					errors++;
				else if (obj.Status == GarStatus.Warn)
					warns++;
				else if (obj.Status == GarStatus.Ok2)
					oks++;
			}
			// The differences are taken against the counts of the last load: 40 errors after 50
			// loaded shows -10. The percentages use gars.Count even if Stop ended the loop early.
			tsbMsg.Text = string.Format("{0} ({1}%, {2}) errors, {3} ({4}%, {5}) warns, {6} ok2 in {7} objects", errors, errors * 100 / gars.Count, _outWithSign(errors - m_Errors), warns, warns * 100 / gars.Count, _outWithSign(warns - m_Warnings), oks, gars.Count);
			tsbProgress.Visible = false;
			tsbStop.Visible = false;
			errorListControl1.Target = gars;
		}

		void tsbTyps_SelectedIndexChanged(object sender, EventArgs e)
		{
			// With both filters at index 0, m_AllGars itself is shown; otherwise a new list is
			// built.
			if (tsbTyps.SelectedIndex == 0 && tsbLevel.SelectedIndex == 0)
			{
				errorListControl1.Target = m_AllGars;
				return;
			}
			List<GarObject> res = new List<GarObject>();
			foreach (GarObject gg in m_AllGars)
			{
				// Type index 1 keeps Error objects, 2 keeps Warn and 3 keeps Ok2.
				if (!(tsbTyps.SelectedIndex == 0 || (tsbTyps.SelectedIndex == 1 && gg.Status == GarStatus.Error) || (tsbTyps.SelectedIndex == 2 && gg.Status == GarStatus.Warn) || (tsbTyps.SelectedIndex == 3 && gg.Status == GarStatus.Ok2)))
					continue;
				if (tsbLevel.SelectedIndex != 0)
				{
					// Level indexes follow the combo box items. 1 keeps districts, municipal
					// areas, regions and settlements; 2 keeps cities and villages; 3 territories;
					// 4 streets; 5 estates; 6 houses. Rooms pass only at level 0.
					if (tsbLevel.SelectedIndex == 1)
					{
						if (!(gg.Level == GarLevel.District || gg.Level == GarLevel.MunicipalArea || gg.Level == GarLevel.Region || gg.Level == GarLevel.Settlement))
							continue;
					}
					else if (tsbLevel.SelectedIndex == 2)
					{
						if (!(gg.Level == GarLevel.City || gg.Level == GarLevel.Village))
							continue;
					}
					else if (tsbLevel.SelectedIndex == 3)
					{
						if (gg.Level != GarLevel.Territory)
							continue;
					}
					else if (tsbLevel.SelectedIndex == 4)
					{
						if (gg.Level != GarLevel.Street)
							continue;
					}
					else if (tsbLevel.SelectedIndex == 5)
					{
						if (gg.Level != GarLevel.Estate)
							continue;
					}
					else if (tsbLevel.SelectedIndex == 6)
					{
						if (gg.Level != GarLevel.House)
							continue;
					}
				}
				res.Add(gg);
			}
			errorListControl1.Target = res;
		}

		/// <summary>
		/// Both combo boxes feed the same filter, so changing either one rebuilds the list from
		/// both selections.
		/// </summary>
		void tsbLevel_SelectedIndexChanged(object sender, EventArgs e)
		{
			tsbTyps_SelectedIndexChanged(sender, e);
		}
	}
}
