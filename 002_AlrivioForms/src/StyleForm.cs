/*
 * Shows a border-and-fill dialog seeded from an existing cell and turns the user's choices into a
 * new CellStaticText. Editing a side's color or width ticks that side's box and redraws the
 * preview panels through updateSamples. The All Borders editors copy their value into the four
 * side editors, which fires those side handlers in turn. ShowDialog returns null unless OK is
 * pressed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Alrivio.Util;
namespace Alrivio.Forms{
	public partial class StyleForm : Form{
		/// <summary>
		/// asSelection stays false whenever null is returned.
		/// </summary>
		public CellBase ShowDialog(Form caller, CellBase seed, out bool asSelection){
			updateSamples();
			asSelection = false;
			if(seed != null){
				if(seed.FillColor != Color.Empty) eFillColor.Color = seed.FillColor;
				if(seed.TopColor != Color.Empty) eTopColor.Color = seed.TopColor;
				eTopWidth.Value = seed.TopInset;
				if(seed.RightColor != Color.Empty) eRightColor.Color = seed.RightColor;
				eRightWidth.Value = seed.RightInset;
				if(seed.BottomColor != Color.Empty) eBottomColor.Color = seed.BottomColor;
				eBottomWidth.Value = seed.BottomInset;
				if(seed.LeftColor != Color.Empty) eLeftColor.Color = seed.LeftColor;
				eLeftWidth.Value = seed.LeftInset;
				// Loading the seed into the editors fires their change handlers, which tick the
				// side boxes; clearing them here means only sides the user touches afterwards are
				// applied.
				eTop.Checked = eRight.Checked = eBottom.Checked = eLeft.Checked = eFill.Checked = false;
			}
			if(ShowDialog(caller) != DialogResult.OK) return null;
			var result = new CellStaticText();
			// -1 marks a side left unchecked, distinct from a checked side of width 0.
			result.TopInset = result.RightInset = result.BottomInset = result.LeftInset = -1;
			if(eTop.Checked){
				result.TopInset = (int)eTopWidth.Value;
				result.TopColor = eTopColor.Color;
				// A checked side of width 0 keeps inset 0 but drops its color, e.g. top checked at
				// width 0 gives TopInset 0 and TopColor Empty.
				if(result.TopInset == 0) result.TopColor = Color.Empty;
			}
			if(eRight.Checked){
				result.RightInset = (int)eRightWidth.Value;
				result.RightColor = eRightColor.Color;
				if(result.RightInset == 0) result.RightColor = Color.Empty;
			}
			if(eBottom.Checked){
				result.BottomInset = (int)eBottomWidth.Value;
				result.BottomColor = eBottomColor.Color;
				if(result.BottomInset == 0) result.BottomColor = Color.Empty;
			}
			if(eLeft.Checked){
				result.LeftInset = (int)eLeftWidth.Value;
				result.LeftColor = eLeftColor.Color;
				if(result.LeftInset == 0) result.LeftColor = Color.Empty;
			}
			if(eFill.Checked) result.FillColor = eFillColor.Color;
			asSelection = eAllCells.Checked;
			return result;
		}
		void updateSamples(){
			eFillSample.BackColor = eFillColor.Color;
			eTopSample.BackColor = eTopColor.Color;
			eRightSample.BackColor = eRightColor.Color;
			eBottomSample.BackColor = eBottomColor.Color;
			eLeftSample.BackColor = eLeftColor.Color;
			// Preview bar thickness in pixels equals the spinner value, 0 to 20.
			eTopSample.Height = (int)eTopWidth.Value;
			eRightSample.Width = (int)eRightWidth.Value;
			eBottomSample.Height = (int)eBottomWidth.Value;
			eLeftSample.Width = (int)eLeftWidth.Value;
		}
		void topChanged(object sender, EventArgs e){eTop.Checked = true; updateSamples();}
		void rightChanged(object sender, EventArgs e){eRight.Checked = true; updateSamples();}
		void bottomChanged(object sender, EventArgs e){eBottom.Checked = true; updateSamples();}
		void leftChanged(object sender, EventArgs e){eLeft.Checked = true; updateSamples();}
		void fillChanged(object sender, EventArgs e){eFill.Checked = true; updateSamples();}
		/// <summary>
		/// Setting each side's EditValue raises that side's handler, so this also ticks all four
		/// side boxes.
		/// </summary>
		void eAllWidth_EditValueChanged(object sender, EventArgs e) {
			eTopWidth.EditValue = eAllWidth.EditValue;
			eBottomWidth.EditValue = eAllWidth.EditValue;
			eLeftWidth.EditValue = eAllWidth.EditValue;
			eRightWidth.EditValue = eAllWidth.EditValue;
		}
		void eAllColor_EditValueChanged(object sender, EventArgs e) {
			eTopColor.Color = eAllColor.Color;
			eBottomColor.Color = eAllColor.Color;
			eLeftColor.Color = eAllColor.Color;
			eRightColor.Color = eAllColor.Color;
		}
	}
}
