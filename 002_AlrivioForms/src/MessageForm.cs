/*
 * Builds and runs a modal message box whose buttons are created at run time from an array of
 * captions. The static Show overloads create a form, call show2 and return the index of the chosen
 * caption. show2 measures the text to size the window, lays out the caption buttons in centred
 * rows followed by optional Details and Help buttons, then blocks in ShowDialog. A click handler
 * stores the clicked button's index in selectedButton and closes the form. The exception and
 * search terms are kept in fields so the Details and Help buttons can use them after layout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace Alrivio.Forms
{
	public class MessageForm : Form
	{

		public static readonly string YES = "&Yes";
		public static readonly string NO = "&No";
		public static readonly string CANCEL = "&Cancel";
		public static readonly string OK = "&OK";

		public static readonly string[] AYESNO = {YES, NO};
		public static readonly string[] AYESNOCANCEL = {YES, NO, CANCEL};
		public static readonly string[] AOK = {OK};
		public static readonly string[] AOKCANCEL = {OK, CANCEL};
        /// <summary>
        /// Shared by every message box; when it is null no Help button is shown and a help click
        /// does nothing.
        /// </summary>
        public static IHelpProvider HelpProvider;

        public const int MINWIDTH_EXCEPTION = 400;

		private System.Windows.Forms.Panel iconPanel;
		private System.Windows.Forms.Panel messagePanel;
		private System.Windows.Forms.Panel headerPanel;
		private System.Windows.Forms.Panel rightPanel;
		private DevExpress.XtraEditors.SimpleButton bHelp;
		private DevExpress.XtraEditors.SimpleButton bDetails;
		private System.Windows.Forms.Panel exceptionPanel;
		private System.Windows.Forms.ImageList iDetails;
		private DevExpress.XtraEditors.MemoEdit eMessage;
		private DevExpress.XtraEditors.MemoEdit eException;
		private System.Windows.Forms.Panel buttonPanel;
		
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Caption buttons in caption order, so an index here matches the index in buttonTexts and
		/// the value handed back to the caller.
		/// </summary>
		List<SimpleButton> buttons = new List<SimpleButton>();
        /// <summary>
        /// Stays -1 when the dialog closes without a caption button being clicked, and that -1 is
        /// then returned.
        /// </summary>
        private int selectedButton = -1;

        /// <summary>
        /// Height after layout with details collapsed; the Details button restores it when the
        /// exception panel is hidden again.
        /// </summary>
        int windowHeight;

		private System.Exception ex;
        private string searchTerms;

		public MessageForm() {
			InitializeComponent();
		}
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Alrivio.Forms.MessageForm));
			this.buttonPanel = new System.Windows.Forms.Panel();
			this.bDetails = new DevExpress.XtraEditors.SimpleButton();
			this.iDetails = new System.Windows.Forms.ImageList(this.components);
			this.bHelp = new DevExpress.XtraEditors.SimpleButton();
			this.iconPanel = new System.Windows.Forms.Panel();
			this.messagePanel = new System.Windows.Forms.Panel();
			this.eMessage = new DevExpress.XtraEditors.MemoEdit();
			this.eException = new DevExpress.XtraEditors.MemoEdit();
			this.headerPanel = new System.Windows.Forms.Panel();
			this.rightPanel = new System.Windows.Forms.Panel();
			this.exceptionPanel = new System.Windows.Forms.Panel();
			this.buttonPanel.SuspendLayout();
			this.messagePanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.eMessage.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eException.Properties)).BeginInit();
			this.exceptionPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonPanel
			// 
			this.buttonPanel.Controls.Add(this.bDetails);
			this.buttonPanel.Controls.Add(this.bHelp);
			resources.ApplyResources(this.buttonPanel, "buttonPanel");
			this.buttonPanel.Name = "buttonPanel";
			// 
			// bDetails
			// 
			resources.ApplyResources(this.bDetails, "bDetails");
			this.bDetails.ImageIndex = 0;
			this.bDetails.ImageList = this.iDetails;
			this.bDetails.Name = "bDetails";
			this.bDetails.Click += new System.EventHandler(this.bDetails_Click);
			// 
			// iDetails
			// 
			this.iDetails.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iDetails.ImageStream")));
			this.iDetails.TransparentColor = System.Drawing.Color.Magenta;
			this.iDetails.Images.SetKeyName(0, "");
			this.iDetails.Images.SetKeyName(1, "");
			// 
			// bHelp
			// 
			resources.ApplyResources(this.bHelp, "bHelp");
			this.bHelp.Name = "bHelp";
			this.bHelp.Click += new System.EventHandler(this.bHelp_Click);
			// 
			// iconPanel
			// 
			resources.ApplyResources(this.iconPanel, "iconPanel");
			this.iconPanel.Name = "iconPanel";
			// 
			// messagePanel
			// 
			this.messagePanel.Controls.Add(this.eMessage);
			resources.ApplyResources(this.messagePanel, "messagePanel");
			this.messagePanel.Name = "messagePanel";
			// 
			// eMessage
			// 
			resources.ApplyResources(this.eMessage, "eMessage");
			this.eMessage.Name = "eMessage";
			this.eMessage.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
			this.eMessage.Properties.HideSelection = false;
			this.eMessage.Properties.MaxLength = 32767;
			this.eMessage.Properties.ReadOnly = true;
			this.eMessage.Properties.ScrollBars = System.Windows.Forms.ScrollBars.None;
			this.eMessage.TabStop = false;
			// 
			// eException
			// 
			resources.ApplyResources(this.eException, "eException");
			this.eException.Name = "eException";
			this.eException.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Style3D;
			this.eException.Properties.HideSelection = false;
			this.eException.Properties.MaxLength = 32767;
			this.eException.Properties.ReadOnly = true;
			// 
			// headerPanel
			// 
			resources.ApplyResources(this.headerPanel, "headerPanel");
			this.headerPanel.Name = "headerPanel";
			this.headerPanel.Tag = "Simply holds white space";
			// 
			// rightPanel
			// 
			resources.ApplyResources(this.rightPanel, "rightPanel");
			this.rightPanel.Name = "rightPanel";
			// 
			// exceptionPanel
			// 
			this.exceptionPanel.Controls.Add(this.eException);
			resources.ApplyResources(this.exceptionPanel, "exceptionPanel");
			this.exceptionPanel.Name = "exceptionPanel";
			// 
			// MessageForm
			// 
			resources.ApplyResources(this, "$this");
			this.ControlBox = false;
			this.Controls.Add(this.messagePanel);
			this.Controls.Add(this.headerPanel);
			this.Controls.Add(this.rightPanel);
			this.Controls.Add(this.iconPanel);
			this.Controls.Add(this.buttonPanel);
			this.Controls.Add(this.exceptionPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MessageForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.buttonPanel.ResumeLayout(false);
			this.messagePanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.eMessage.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eException.Properties)).EndInit();
			this.exceptionPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// defaultButton and cancelButton are indexes into buttonTexts; the form is disposed once
		/// show2 returns after the modal dialog has closed.
		/// </summary>
		public static int Show(string text, string[] buttonTexts, int defaultButton, int cancelButton, string searchTerms, System.Exception ex) {
			using(MessageForm form = new MessageForm()) {
				return form.show2(text, searchTerms, ex, buttonTexts, defaultButton, cancelButton);
			}
		}

		public static int Show(string text, string[] buttonTexts, int defaultButton, int cancelButton) {
			return Show(text, buttonTexts, defaultButton, cancelButton, null, null);
		}

		public static int Show(string text, string[] buttonTexts) {
			return Show(text, buttonTexts, 0, 0, null, null);
		}

		public static void ShowOK(string text) {
			Show(text, AOK, 0, 0, null, null);
		}
        public static void ShowOK(Form caller, string text)
        {
            Show(text, AOK, 0, 0, null, null);
        }

		public static void ShowOK(Form caller, string text, string searchTerms, Exception ex) {
			Show(text, AOK, 0, 0, searchTerms, ex);
		}
		public static void ShowOK(string text, string searchTerms, Exception ex)
		{
			Show(text, AOK, 0, 0, searchTerms, ex);
		}
        /// <summary>
        /// True only when OK, index 0, is chosen; Cancel or any other way of closing gives false.
        /// </summary>
        public static bool ShowOKCANCEL(string text) {
            return Show(text, AOKCANCEL, 0, 1, null, null) == 0;
        }
		public static int ShowYESNO(string text) {
			return Show(text, AYESNO, 0, 1, null, null);
		}
		public static int ShowYESNOCANCEL(string text) {
			return Show(text, AYESNOCANCEL, 0, 2, null, null);
		}


		private int show2(string text, string searchTerms, Exception ex, string[] buttonTexts, int defaultButton, int cancelButton) {
			// Help needs both a provider and something to look up; Details is offered only when
			// there is an exception to show.
			bool needsHelpButton = HelpProvider != null && (searchTerms != null || ex != null);
			bool needsDetailsButton = ex != null;
			this.searchTerms = searchTerms;
			this.ex = ex;

			Graphics g = CreateGraphics();
			// Horizontal room taken by the side panels, so the text may use at most
			// MaximumSize.Width minus this.
			int iconWidth = this.iconPanel.Size.Width + this.rightPanel.Size.Width;
			int maxMessageX = MaximumSize.Width - iconWidth;

			Size minSize = MinimumSize;
			if(buttonTexts.Length == 3) {
				minSize.Width = 281;
			}
			MinimumSize = minSize;

			// Measuring with a width limit wraps the text, so size.Height is the height of the
			// wrapped message.
			SizeF size = g.MeasureString(text, eMessage.Font, maxMessageX);
			// Clamped to MinimumSize and MaximumSize here, since Mono does not clamp it before the
			// form is shown.
			this.Width = Math.Min(Math.Max((int)size.Width + iconWidth, MinimumSize.Width), MaximumSize.Width);

			// Every button gets the same width: at least 83, or the widest caption plus 32 of
			// padding.
			int buttonWidth = 83;
			for(int i = 0; i < buttonTexts.Length; i ++) {
				SizeF textSize = g.MeasureString(buttonTexts[i], bDetails.Font);
				buttonWidth = Math.Max(buttonWidth, (int)textSize.Width + 32);
			}
			int buttonCount = buttonTexts.Length;
			if(needsHelpButton)
				buttonCount ++;
			if(needsDetailsButton)
				buttonCount ++;

			int maxx = this.Width;
			// rowcnt is the number of buttons per row, clamped to 1..buttonCount, and rows is the
			// ceiling of buttonCount / rowcnt. Example: width 300 and buttonWidth 83 give 292 / 83
			// = 3 per row; three captions plus Details make 4 buttons, so 2 rows and a panel 8 + 2
			// * 32 = 72 high.
			int rowcnt = (maxx - 8) / buttonWidth;
			if(rowcnt > buttonCount)
				rowcnt = buttonCount;
			if(rowcnt < 1)
				rowcnt = 1;
			int rows = buttonCount / rowcnt;
			if(rows * rowcnt < buttonCount)
				rows ++;
			buttonPanel.Height = 8 + rows * 32;

			int[] positions = new int[rowcnt];
			// Centres the row: with the numbers above, (300 - 3 * 83) / 2 = 25, giving columns at
			// 25, 108 and 191.
			int starter = (maxx - rowcnt * buttonWidth) / 2;
			for(int i = 0; i < rowcnt; i ++) 
				positions[i] = i * buttonWidth + starter;

			int row = 0;
			int col = -1;
			for(int i = 0; i < buttonTexts.Length; i ++) {
				buttonPosition(rowcnt, ref row, ref col);
                int buttonx = positions[col];
                int buttony = row*32;
				// Width less 8 leaves a gap between neighbours on the same column grid.
				createOneButton(buttonTexts[i], i, buttonWidth - 8, new Point(buttonx, buttony));
			}
     
			int num = buttonTexts.Length;
			// Details and then Help continue the same grid after the caption buttons, and their
			// tab order follows on from the captions.
			if(needsDetailsButton) {
				bDetails.Visible = true;
				buttonPosition(rowcnt, ref row, ref col);
				bDetails.Left = positions[col];
				bDetails.Top = row * 32;
				bDetails.TabIndex = num ++;
                bDetails.Width = buttonWidth - 8;
			}
			if(needsHelpButton) {
				bHelp.Visible = true;
				buttonPosition(rowcnt, ref row, ref col);
                bHelp.Left = positions[col];
                bHelp.Top = row * 32;
                bHelp.TabIndex = num++;
                bHelp.Width = buttonWidth - 8;
			}

			// Window height is the wrapped text plus header, button rows and a margin of 48, saved
			// before the Details panel can add to it.
			int extra = headerPanel.Height + buttonPanel.Height + 48;
			this.Height = (int)size.Height +  extra;
			windowHeight = this.Height;

			eMessage.Text = text;
			// Short text is centred vertically by padding the header with half of the spare
			// message-panel height.
			if(size.Height < messagePanel.Height) 
				headerPanel.Height += (int)((messagePanel.Height - size.Height) / 2f);
			// Text measuring under 15 high is also centred horizontally.
			if(size.Height < 15)
				eMessage.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
	
			// Re-measured at the editor's real width; if it overflows by more than 60, the right
			// panel is hidden to widen the text and a vertical scroll bar is shown.
			size = g.MeasureString(eMessage.Text, eMessage.Font, eMessage.Width);
			if((int)size.Height > eMessage.Height + 60) {
				rightPanel.Visible = false;
				eMessage.Properties.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			}
			else {
				rightPanel.Visible = true;
				eMessage.Properties.ScrollBars = System.Windows.Forms.ScrollBars.None;
			}
			if(ex != null) 
				eException.Text = ex.Message + Environment.NewLine + ex.StackTrace;
			g.Dispose();
			
			// An out-of-range defaultButton throws here and is ignored, leaving focus where the
			// form puts it.
			try {
				ActiveControl = (Control)buttons[defaultButton];
			}
			catch(Exception) { }

			// Pressing Escape performs this button's click, so it returns cancelButton's index
			// like a normal click.
			CancelButton = (SimpleButton)buttons[cancelButton];

			// Blocks until a click handler calls Close.
			ShowDialog();
			return selectedButton;
		}
        /// <summary>
        /// Advances one column, wrapping to column 0 of the next row; starting from col -1, the
        /// first call gives row 0, col 0.
        /// </summary>
        private void buttonPosition(int rowcnt, ref int row, ref int col)
        {
            col = col + 1;
            if (col == rowcnt)
            {
                row = row + 1;
                col = 0;
            }
        }
		private void createOneButton(string text, int num, int bWidth, Point point) {
			SimpleButton button = new DevExpress.XtraEditors.SimpleButton();
			this.buttonPanel.Controls.Add(button);
			button.Anchor = ((AnchorStyles.Bottom));
			button.Location = point;
			button.Name = "button" + num.ToString();
			button.TabIndex = num;
			button.Text = text;
			// Tag carries the caption index that button_Click hands back through selectedButton.
			button.Tag = num;
			button.Width = bWidth;
			// Matches the designer-made Help button's height so all buttons in the rows are alike.
			button.Height = this.bHelp.Height;
			button.Click += new System.EventHandler(this.button_Click);
			buttons.Add(button);
		}
		private void button_Click(object sender, EventArgs e) {
			DevExpress.XtraEditors.SimpleButton button = (DevExpress.XtraEditors.SimpleButton)sender;
			selectedButton = (int)button.Tag;
            Close();
		}
		private void bDetails_Click(object sender, EventArgs e) {
			// Expanding adds the panel's height and widens to at least MINWIDTH_EXCEPTION;
			// collapsing goes back to windowHeight. Image 1 marks the expanded state, image 0 the
			// collapsed one.
			exceptionPanel.Visible = !exceptionPanel.Visible;
			if(exceptionPanel.Visible) {
				Height += exceptionPanel.Height;
                if (Width < MINWIDTH_EXCEPTION)
                    Width = MINWIDTH_EXCEPTION;
				bDetails.ImageIndex = 1;
			}
			else {
				Height = windowHeight;
				bDetails.ImageIndex = 0;
			}
		}
		private void bHelp_Click(object sender, EventArgs e) {
            if (HelpProvider == null)   //--- Should never happen
                return;
            // Uses the search terms and exception stored by show2.
            HelpProvider.HelpProvider_GetHelp(searchTerms, ex);
        }
    }
}
