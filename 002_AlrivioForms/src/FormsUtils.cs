/*
 * Static helpers for the WinForms layer. CreateNutForm picks a new form from a nut's runtime type
 * and editing context, building UserDefNut result windows by reflection from compiled user code.
 * Other helpers let the user pick a linked pond, make preset file dialogs, save a dataset behind a
 * progress form, infer add and delete rights from a table's key type names, and copy rows to the
 * clipboard as HTML and CSV.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Web; // for HttpUtility.HtmlEncode method
using System.Windows.Forms;

using Alrivio.Data;
using Alrivio.Util;

namespace Alrivio.Forms
{
	public abstract class FormsUtils
	{
		/// <summary>
		/// Parallel arrays: the display name at each index labels the class name at the same index,
		/// so index 0 pairs "FishnetNut" with "Data Subset"; change both arrays together.
		/// </summary>
		public static string[] NUTCLASSNAMES = { "FishnetNut", "OutsourceNut", "ListNut", "SlateNut", "ReportNut", 
												 "LabelPrintNut", "BulkOpNut", "CodeNut", "UserDefNut", "NutBase" };
		public static string[] NUTDISPLAYNAMES = { "Data Subset", "Data Outsource", "List", "Window", "Report", 
												   "Label Printer", "Bulk Operation", "Code", "User-defined", "Any" };

		[DllImport("user32.dll", CharSet=CharSet.Auto, ExactSpelling=true)]
		public static extern short GetKeyState(int keyCode);
		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		public static extern int SendMessage(IntPtr handle, int msg, int wParam, IntPtr lParam);

		/// <summary>
		/// Returns a fresh form without loading the nut into it. The is checks run in order, so a
		/// nut matching an earlier type gets that earlier form. Any exception, including an unknown
		/// type, is shown in a message box and null is returned, so callers must check for null.
		/// </summary>
		public static NutFormBase CreateNutForm(NutBase nut, NutEditingContext context, NutGroup nutGroup)
		{
			try
			{
				// SlateNut, ReportNut and UserDefNut get a different form for ResultsOnly than for other
				// contexts; the rest use one form for every context.
				if (nut is FishnetNut)
					return new FishnetForm();
				if (nut is OutsourceNut)
					return new OutsourceForm();
				else if (nut is ListNut)
					return new ListForm();
				else if (nut is SlateNut)
					if (context == NutEditingContext.ResultsOnly)
						return new SlateViewForm();
					else
						return new SlateEditForm();
				else if (nut is ReportNut)
					if (context == NutEditingContext.ResultsOnly)
						return new ReportViewForm();
					else
						return new ReportEditForm();
				else if (nut is LabelPrintNut)
					return new LabelPrintEditForm();
				else if (nut is BulkOpNut)
					return new BulkOpForm();
				else if (nut is CodeNut)
					return new CodeForm();
				else if (nut is UserDefNut)
					if (context == NutEditingContext.ResultsOnly)
					{
						// In ResultsOnly mode the window class comes from the user's compiled code, so it
						// must have a public parameterless constructor and derive from NutFormBase
						// or the cast below throws.
						UserDefNut udn = (UserDefNut)nut;
						// A reference that resolves to something other than a CodeNut makes this
						// cast throw, which the outer catch reports.
						CodeNut codeNut = (CodeNut)udn.Code.Resolve(nutGroup, nut);
						CodeController cc = new CodeController(codeNut, nutGroup.MainPond);
						Type formType = cc.FindType(udn.WindowClassName);
						if (formType == null)
							throw new Exception("Cannot run external code");
						ConstructorInfo formConstructor = formType.GetConstructor(new System.Type[] { });
						try
						{
							return (NutFormBase)formConstructor.Invoke(new object[] { });
						}
						catch (Exception e)
						{
							// ConstructorInfo.Invoke wraps an exception from the constructor in a
							// TargetInvocationException; rethrowing the inner one lets the message
							// box show the user code's own message.
							if (e.InnerException != null)
								throw e.InnerException;
							else
								throw e;
						}
					}
					else
					{
						return new UserDefForm();
					}
				else
					throw new Exception("Can't create form for " + nut.GetType().Name);
			}
			catch (Exception exc)
			{
				MessageForm.ShowOK(exc.Message, null, exc);
			}
			return null;
		}

		public static bool ShiftKeyIsDown()
		{
			// Read through WinForms, which also works where user32's GetKeyState is missing (Mono).
			return (Control.ModifierKeys & Keys.Shift) != 0;
		}

		// can return null if user cancels, or if ponds aren't linked!
		public static AxPond UserSelectPond(Form caller, AxPond mainPond, string prompt)
		{
			using (SelectForm selectSource = new SelectForm())
			{
				// A null from the dialog means cancel, but a chosen ID that no longer finds a
				// linked pond throws rather than returning null.
				string[] linkedAxisIDs = mainPond.LinkedPonds.GetLinkedAxisIDs(false, true);
				string selectedAxisID = selectSource.ShowDialog(caller, "Select Database", prompt, new List<string>(linkedAxisIDs));
				if (selectedAxisID == null)
					return null;	// the user hit cancel

				AxPond linkedPond = mainPond.GetLinkedPond(selectedAxisID);
				if (linkedPond == null)
					throw new Exception("Can't find linked database (194)");
				return linkedPond;
			}
		}

		/// <summary>
		/// These factories return dialogs the caller owns and must dispose; each Filter string
		/// alternates a label and its patterns, separated by bars.
		/// </summary>
		public static OpenFileDialog GetOpenXMLDialog(string caption)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "XML Files (*.xml)|*.xml";
			ofd.DefaultExt = "xml";
			ofd.Title = caption;
			return ofd;
		}

		public static OpenFileDialog GetOpenTextDialog(string caption)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "Text files|*.txt;*.csv|All files|*.*";
			ofd.DefaultExt = "txt";
			ofd.Title = caption;
			return ofd;
		}

		public static OpenFileDialog GetOpenMergeableDialog(string caption)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "Mailmerge source files|*.txt;*.rtf;*.htm;*.html;*.xml|All files|*.*";
			ofd.Title = caption;
			return ofd;
		}

		public static SaveFileDialog GetSaveAsXMLDialog()
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = "XML Files (*.xml)|*.xml";
			sfd.DefaultExt = "xml";
			return sfd;
		}

		public static SaveFileDialog GetSaveAsTextDialog()
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = "Text Files (*.txt)|*.txt";
			sfd.DefaultExt = "txt";
			return sfd;
		}

		public static SaveFileDialog GetSaveAsAxisDialog()
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = "Axisbase1 Files (*.alrivio)|*.alrivio";
			sfd.DefaultExt = "alrivio";
			return sfd;
		}

		public static System.Xml.XmlDocument CreateAxisbaseXml()
		{
			System.Xml.XmlDocument resultDoc = new System.Xml.XmlDocument();
			resultDoc.LoadXml("<axisbase1 />");
			return resultDoc;
		}

		/// <summary>
		/// Returns true when there is nothing to save. The inner finally closes the progress form
		/// even if SaveFish throws, and the outer catch then reports the error and returns false.
		/// </summary>
		public static bool SaveDataSet(Form caller, AxDataSet ds, AxPond pond, ListController lc)
		{
			if (!ds.HasChanges()) 
			{
				return true;
			}
			else
			{
				ProgressForm pf = new ProgressForm();
				pf.SetupAndShow(caller, "Saving", null, true, true);
				try {
					try {
						pond.SaveFish(ds, pf);
					}
					finally {
						pf.Finish();
					}
				} 
				catch (Exception error) {
					MessageForm.ShowOK(caller, error.Message, null, error);
					return false;
				}

				// Changes or errors still present after SaveFish returns mean some rows were not
				// saved, so they are listed in the error form and the save counts as failed.
				if (ds.HasChanges() || ds.HasErrors)
				{
					using (DataSetErrorForm errorForm = new DataSetErrorForm())
					{
						errorForm.ShowDialog(ds, lc);
					}
					return false;
				}
				else
					return true;
			}
		}

		// look at all the names in a status table. if any of them represent the same compound type, 
		// all of them do. in that case, set out parameters to represent the true privileges of the user
		// in that database, not just thruogh one name.
		// it is ok to set addPermitted and deletePermitted to false coming in.
		public static void InferTableRights(AxDataTable dt, AxPond mainPond, out bool addPermitted, out bool deletePermitted)
		{
			// Rights start true and each matched type can only clear them, so the result is the
			// AND over all matched types: if only one of two matched types lacks Delete, add stays
			// true and delete becomes false. A null table or no match gives both false.
			bool foundMatch = false;
			addPermitted = true;
			deletePermitted = true;
			if (dt != null)
			{
				AxPond pondOfCouncil;
				foreach (string s in dt.GetKeyedTypeNames())
				{
					AxCompoundType act = mainPond.GetLinkedAxisType(s, out pondOfCouncil);
					if (act != null)
					{
						foundMatch = true;
						if (!pondOfCouncil.HasRight(act.Name, RightKind.Add))
							addPermitted = false;
						if (!pondOfCouncil.HasRight(act.Name, RightKind.Delete))
							deletePermitted = false;
					}
				}
			}

			// if we never found a match, set both rights to false.
			if (!foundMatch)
			{
				addPermitted = false;
				deletePermitted = false;
			}
		}

		public static void CopyTabularToClipboard(List<DataRow> rows)
		{
			if (rows == null || rows.Count == 0)
				return;

			// Columns come from the first row's table, so every row is expected to belong to it.
			// The first flag puts commas between values, never before the first.
			DataTable dt = rows[0].Table;
			StringBuilder htmlSB = new StringBuilder("<table border=1><tr>");
			StringBuilder unicodeSB = new StringBuilder();
			bool first = true;
			foreach (DataColumn dc in dt.Columns)
			{
				htmlSB.Append("<th>" + HttpUtility.HtmlEncode(dc.Caption) + "</th>");
				if (first) {
					first = false;
				}
				else {
					unicodeSB.Append(',');
				}
				unicodeSB.Append(AxDataTable.ObjectToCSV(dc.Caption));
			}
			unicodeSB.Append("\r\n");

			foreach (DataRow dr in rows)
			{
				first = true;
				htmlSB.Append("\r\n<tr>");
				foreach (DataColumn dc in dt.Columns)
				{
					htmlSB.Append("<td>" + HttpUtility.HtmlEncode(dr[dc].ToString()) + "</td>");
					if (first)
					{
						first = false;
					}
					else
					{
						unicodeSB.Append(',');
					}
					unicodeSB.Append(AxDataTable.ObjectToCSV(dr[dc]));
				}
				htmlSB.Append("</tr>");
				unicodeSB.Append("\r\n");
			}

			string fromOverseas = unicodeSB.ToString();

			string html = htmlSB.ToString();

			System.Text.Encoding enc = System.Text.Encoding.UTF8;
			// CF_HTML header whose offsets count bytes from the start of the data. The 000000
			// format pads each number to six digits, so the header is the same length with zeros
			// as with real offsets, which is why the zero-filled copy can measure it.
			string htmlFormatText = "Version:0.9\r\nStartHTML:{0:000000}\r\nEndHTML:{1:000000}\r\nStartFragment:{2:000000}\r\nEndFragment:{3:000000}\r\n";
			string htmlHead = "<html>\r\n<head>\r\n" +
								 "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + enc.WebName + "\">\r\n" +
								 "<title>HTML clipboard</title>\r\n</head>\r\n<body>\r\n";
			string htmlTail = "\r\n</body>\r\n</html>\r\n";

			// the 4 zeros are a placeholder for length calculation.
			string lengthHTML = string.Format(htmlFormatText, 0, 0, 0, 0);
			// Counts are in UTF-8 bytes, not characters, because the offsets index the encoded
			// stream and a non-ASCII caption takes more bytes than characters.
			int lengthHTMLByteCount = enc.GetByteCount(lengthHTML);
			int lengthHTMLHeadByteCount = enc.GetByteCount(htmlHead);
			int lengthHTMLContentByteCount = enc.GetByteCount(html);
			int lengthHTMLTailByteCount = enc.GetByteCount(htmlTail);
			// With header H, head Hh, table C and tail T bytes, StartHTML is H, StartFragment
			// H+Hh, EndFragment H+Hh+C and EndHTML H+Hh+C+T; H=105, Hh=150, C=400, T=24 gives 105,
			// 255, 655, 679.
			string finalHTMLFormat = string.Format(htmlFormatText,
					lengthHTMLByteCount, lengthHTMLByteCount + lengthHTMLHeadByteCount + lengthHTMLContentByteCount + lengthHTMLTailByteCount, 
						lengthHTMLByteCount + lengthHTMLHeadByteCount, lengthHTMLByteCount + lengthHTMLHeadByteCount + lengthHTMLContentByteCount);

			// Create DataObject
			string finalHTML = finalHTMLFormat + htmlHead + html + htmlTail;
			
            DataObject oDataObj = new DataObject();
			// The HTML goes in as the same UTF-8 bytes that were measured, so the offsets match;
			// the CSV goes in as a string with auto-conversion allowed.
			oDataObj.SetData(DataFormats.Html, new MemoryStream(enc.GetBytes(finalHTML)));
			oDataObj.SetData(DataFormats.UnicodeText, true, fromOverseas);

			// Send data to the clipboard
			Clipboard.SetDataObject(oDataObj, true);
		}
	}
}
