/*
 * Metro label that keeps its translated caption: assigning Name calls TranslateCtrl, and after a
 * success later Text writes are ignored.
 */
using CoreLib.Class;
using MetroFramework.Controls;
using System.Windows.Forms;

namespace xControls.ctrl
{
	/// <summary>
	/// Label control with integrated language
	/// </summary>
	public class xLabel : MetroLabel
	{
		protected LanguageManager lngManager = LanguageManager.GetInstance();
		protected string languageTxt = "";

		public xLabel()
		{
		}

		/// <summary>
		/// This assigns through the hiding Name property, so building the label with an ID
		/// translates it at once.
		/// </summary>
		public xLabel(string lngID)
		{
			this.Name = lngID;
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
				if (lngManager.TranslateCtrl(this))
				{
					this.languageTxt = this.Text;
				}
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
				if (this.languageTxt == "") base.Text = value;
			}
		}
	}
}
