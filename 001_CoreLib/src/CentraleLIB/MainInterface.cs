/*
 * Collects startup values and shared objects (logger, XML, title-bar Label, config path) into
 * MainParameters, which is handed to an ICentraleLIB implementation through Init. Every field is
 * set only in the constructor and exposed through get-only properties, so the bundle does not
 * change once it is built.
 */
using System.Windows.Forms;
using CoreLib.CentraleLIB;
using CoreLib.EEProm;

namespace CoreLib.CentraleLIB
{
    public class MainParameters
    {
        private QSoft.QLog gestoreLog;
        private QSoft.QXml mainXml;
        private Label lbl_titel_bar;
        private int codiceCliente = 0;
        private int codice_centrale = 0;
        private int versione_eeprom = 0;
        private string config_path;
       
        /// <summary>
        /// The three integers come first in the order codiceCliente, codice_centrale,
        /// versione_eeprom; all are int, so passing them in the wrong order still compiles.
        /// </summary>
        public MainParameters(int codiceCliente, int codice_centrale ,  int versione_eeprom, QSoft.QLog gestoreLog,  QSoft.QXml mainXml , Label lbl_title_bar, string config_path )
        {
            this.codiceCliente = codiceCliente;
            this.gestoreLog = gestoreLog;
            this.mainXml = mainXml;
            this.lbl_titel_bar = lbl_title_bar;
            this.config_path = config_path;
            this.codice_centrale = codice_centrale;
            this.versione_eeprom = versione_eeprom;
           
        }

        public int CodiceCliente
        {
            get { return codiceCliente;}
        }

        /// <summary>
        /// Exposes the codice_centrale constructor argument under a different name.
        /// </summary>
        public int IdCentrale
        {
            get { return codice_centrale; }
        }

        public int VesrsioneEEprom
        {
            get { return versione_eeprom; }
        }

        public QSoft.QLog GestoreLog
        {
            get { return gestoreLog; }
        }

        public QSoft.QXml MainXml
        {
            get { return mainXml; }
        }

        public Label LblTitleBar
        {
            get { return lbl_titel_bar; }
        }

        public string CONFIG_PATH
        {
            get { return config_path; }
        }
    }
    public interface ICentraleLIB
    {
        /// <summary>
        /// Takes the read-only MainParameters bundle built by the caller.
        /// </summary>
        void Init(MainParameters mainP);

        bool Close();

        CoreLib.EEProm.EEProm Eeprom { get; set; }

        Form GetActiveForm();
        Form GetActiveForm_XUser();

	}
}
