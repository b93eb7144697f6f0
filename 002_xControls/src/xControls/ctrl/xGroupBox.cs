/*
 * Group box that locks its caption once TranslateCtrl succeeds on a Name change, so later Text
 * assignments no longer apply; it starts with a window background and one-pixel padding.
 */
using System.Windows.Forms;
using CoreLib.Class;

namespace xControls.ctrl
{
	public class xGroupBox : GroupBox
	{
		protected LanguageManager lngManager = LanguageManager.GetInstance();
		protected string languageTxt = "";

		public xGroupBox()
		{
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Padding = new System.Windows.Forms.Padding(1);
		}

		public new string Name
		{
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
				// Translation runs on every rename, and only a translated caption is locked in.
				if (lngManager.TranslateCtrl(this))
					this.languageTxt = this.Text;
			}
		}

		public override string Text
		{
			get
			{
				return base.Text;
			}
			set
			{
				// A non-empty languageTxt drops the assignment silently, but an empty translated
				// caption leaves Text writable.
				if (this.languageTxt == "") base.Text = value;
			}
		}
	}
}
