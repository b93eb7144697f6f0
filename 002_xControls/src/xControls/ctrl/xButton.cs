/*
 * A flat Metro-styled button whose icon comes from an embedded image list keyed by the ImageType
 * names. Its caption can be supplied by LanguageManager. Setting Name triggers the translation.
 * Once a translation is stored, later assignments to Text are ignored.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MetroFramework;

using CoreLib.Class;

namespace xControls.ctrl
{
	public class xButton : Button
    {
		private IContainer components;

        protected string languageTxt = "";
        protected LanguageManager lngManager = LanguageManager.GetInstance();

        public xButton()
        {
            InitializeComponent();

            this.FlatStyle = FlatStyle.Flat;
            this.Font = MetroFonts.Button;
        }

        public void SetImage(ImageType img)
        {
            // The enum member name is the image key, so each ImageType name must match a key given
            // to SetKeyName in InitializeComponent.
            this.Image = imageList.Images[img.ToString()];
        }

		[Category("Info"), Description("Dimensione del bordo")]
        public int BorderSize { get => this.FlatAppearance.BorderSize; set => this.FlatAppearance.BorderSize = value; }

        public new string Name
        {
            get => base.Name;
            set
            {
                base.Name = value;
                // If TranslateCtrl returns true, the current Text is captured into languageTxt. A
                // non-empty capture then locks the caption against later Text assignments.
                if (lngManager.TranslateCtrl(this))
                {
                    languageTxt = Text;
                }
            }
        }

        public override string Text
        {
            get => base.Text;
            set {
                // Assignments go through only while no translated caption has been captured.
                if (languageTxt == "") base.Text = value;
            }
        }

        private ImageList imageList;
        public enum ImageType
        {
            BFlowBlock,     //ImageList nome
            WFlowBlock,
            BDiagram,
            WDiagram,
            BPanel,
            WPanel,
            BUser,
            WUser,
            BConfig,
            BTimer,
            WTimer
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(xButton));
            imageList = new ImageList(components);
            this.SuspendLayout();
            
            imageList.ImageStream = (ImageListStreamer)resources.GetObject("imageList.ImageStream");
            imageList.TransparentColor = Color.Transparent;
            imageList.Images.SetKeyName(0, "BFlowBlock");
            imageList.Images.SetKeyName(1, "WFlowBlock");
            imageList.Images.SetKeyName(2, "BDiagram");
            imageList.Images.SetKeyName(3, "WDiagram");
            imageList.Images.SetKeyName(4, "BPanel");
            imageList.Images.SetKeyName(5, "WPanel");
            imageList.Images.SetKeyName(6, "BUser");
            imageList.Images.SetKeyName(7, "WUser");
            imageList.Images.SetKeyName(8, "BConfig");
            imageList.Images.SetKeyName(9, "BTimer");
            imageList.Images.SetKeyName(10, "WTimer");
            this.ResumeLayout(false);
        }
    }
}
