/*
 * Keeps a list of address test cases, each an input text with an expected object guid and
 * coefficient, and grades how AddressService handles each one. Open parses a semicolon-separated
 * UTF-8 text file, appends the cases to Autotests and clears Changed. Process runs one case
 * through ProcessSingleAddressText and sets it to Ok, Warning or Error. Save writes text, guid and
 * coefficient back in the layout Open reads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;

namespace Dratalix.Address.Gui
{
	/// <summary>
	/// Сравнение с эталоном
	/// </summary>
	public enum AutotestStatus
	{
		/// <summary>
		/// Ещё никак не определено
		/// </summary>
		Undefined,
		/// <summary>
		/// Полное совпадение
		/// </summary>
		Ok,
		/// <summary>
		/// Неточное совпадение
		/// </summary>
		Warning,
		/// <summary>
		/// Отклонение
		/// </summary>
		Error
	}

	/// <summary>
	/// Text, EtalonGuid and EtalonCoef are the stored expectation; the remaining fields are filled
	/// by Process.
	/// </summary>
	public class Autotest
	{
		public string Text;
		public string EtalonGuid;
		public int EtalonCoef;

		public GarObject RealObject;
		public int Coef;
		public AutotestStatus Status;
		public string Message;
		public int TimeMs;
		public object Tag;

		public override string ToString()
		{
			return string.Format("{0}: {1}", Status, Text ?? "");
		}

		public void Process()
		{
			// The object and message from an earlier run are cleared so a failed run does not
			// leave them behind.
			this.RealObject = null;
			this.Message = null;
			try
			{
				var res = AddressService.ProcessSingleAddressText(Text, null);
				if (res == null || res.LastItem == null)
				{
					this.Status = AutotestStatus.Error;
					this.Message = "Адрес вообще не выделен";
					return;
				}
				this.TimeMs = res.Milliseconds;
				this.Coef = res.Coef;
				this.Message = res.ErrorMessage;
				// With no object found, a coefficient of exactly 100 still counts as Ok; any other
				// value fails with a not-found message.
				if (res.LastItemWithGar != null)
				{
					var gars = res.LastItemWithGar.Gars;
					this.Status = AutotestStatus.Ok;
					// When several candidates come back, the one with the expected guid is moved
					// to the front so it is the one compared; the loop breaks right after changing
					// the list, before the enumerator advances again.
					if (gars.Count > 1)
					{
						foreach (var g in gars)
						{
							if (g.Guid == this.EtalonGuid)
							{
								gars.Remove(g);
								gars.Insert(0, g);
								break;
							}
						}
					}
					this.RealObject = gars[0];
					if (this.RealObject.Guid != this.EtalonGuid)
						this.Status = AutotestStatus.Error;
				}
				else if (this.Coef == 100)
					this.Status = AutotestStatus.Ok;
				else
				{
					this.Status = AutotestStatus.Error;
					this.Message = "Объект ФИАС не найден";
				}
				// A correct object with another coefficient is only a Warning, e.g. Coef 90
				// against EtalonCoef 100; a message from the service is kept instead of the
				// mismatch text.
				if (this.Status == AutotestStatus.Ok && this.Coef != this.EtalonCoef)
				{
					this.Status = AutotestStatus.Warning;
					if (this.Message == null)
						this.Message = string.Format("Коэффициент {0} не совпадает с эталонным {1}", this.Coef, this.EtalonCoef);
				}
			}
			catch (Exception ex)
			{
				this.Status = AutotestStatus.Error;
				this.Message = ex.Message;
			}
		}
	}

	public class AutotestsFile
	{
		public List<Autotest> Autotests = new List<Autotest>();

		public bool Changed;

		public void Open(string fname)
		{
			if (!File.Exists(fname))
				return;
			byte[] data = File.ReadAllBytes(fname);
			if (data.Length <= 10)
				return;
			string str = Encoding.UTF8.GetString(data);
			foreach (string s in str.Split('\n'))
			{
				// A line is "text;guid" or "text;guid;coef", and lines without a semicolon are
				// skipped. For "Main st 5;abc;80" the result is Text "Main st 5", EtalonGuid "abc"
				// and EtalonCoef 80. An unparsable coef leaves 0, and an empty guid becomes null.
				int i = s.IndexOf(';');
				if (i < 0)
					continue;
				Autotest te = new Autotest();
				te.Text = s.Substring(0, i).Trim();
				te.EtalonGuid = s.Substring(i + 1).Trim();
				i = te.EtalonGuid.IndexOf(';');
				if (i >= 0)
				{
					int coef; if (int.TryParse(te.EtalonGuid.Substring(i + 1), out coef))
						te.EtalonCoef = coef;
					te.EtalonGuid = te.EtalonGuid.Substring(0, i);
				}
				if (te.EtalonGuid == "")
					te.EtalonGuid = null;

				Autotests.Add(te);
			}
			this.Changed = false;
		}

		public void Save(string fname)
		{
			StringBuilder tmp = new StringBuilder();
			foreach (Autotest te in Autotests)
			{
				// Line breaks and semicolons in the text are replaced so each case stays on one
				// line with the separators Open expects.
				string str = te.Text; 
				if (str != null) 
					str = str.Replace('\n', ' ').Replace('\r', ' ').Replace(';', ',').Trim();
				tmp.AppendFormat("{0};{1};{2}\r\n", str ?? "", te.EtalonGuid ?? "", te.EtalonCoef);
			}
			File.WriteAllBytes(fname, Encoding.UTF8.GetBytes(tmp.ToString()));
		}
	}
}
