/*
 * Metro tile that locks its caption once a Name change has been translated by TranslateCtrl.
 */
using MetroFramework.Controls;
using System.Windows.Forms;

namespace xControls.ctrl
{
	/// <summary>
	/// Tile control with integrated language
	/// </summary>
	public class xTile : MetroTile
	{
		protected CoreLib.Class.LanguageManager lngManager = CoreLib.Class.LanguageManager.GetInstance();
		protected string languageTxt = "";

		/// <summary>
		/// Name is hidden rather than overridden, so renaming through a Control-typed reference
		/// skips translation.
		/// </summary>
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
