/*
 * Validates SEPA direct-debit XML, from a file path or a string, against the embedded
 * pain.008.001.02 schema. Each entry point clears Mensagem and reads the whole document through a
 * schema-validating reader. The handler appends each warning or error, with its line number, to
 * Mensagem. The method then raises MostraResultados with that text as the sender, through
 * EventSyncInvoke when it is set and directly otherwise.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using Faturacao.Helpers;

namespace Faturacao.Services
{   
    public class SEPAValidator 
    {
        private ISynchronizeInvoke EventSyncInvoke
        {
            get;
            set;
        }

        /// <summary>
        /// Raised once after each completed validation; the sender is the accumulated message,
        /// which is empty when nothing was reported.
        /// </summary>
        public event EventHandler MostraResultados;

        private string Mensagem;


        public SEPAValidator()
        {
             Mensagem = "";
        }

        private void RaiseEvent(EventArgs e)
        {
            // Copying the delegate to a local means a handler removed after the null check cannot
            // leave a null to invoke.
            EventHandler ev = MostraResultados;
            if (ev == null) return;
            if (this.EventSyncInvoke == null)
                ev(Mensagem, e);
            else
                this.EventSyncInvoke.Invoke(ev, new object[] { this.Mensagem, e});
        }

        public void ValidarSEPA(string XmlPath)
        {
            string SepaXsd = Utils.LoadEmbeddedText("pain.008.001.02.xsd", Encoding.Default);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(SepaXsd);

            XmlReader xsdReader = new XmlNodeReader(xmlDoc);
            Mensagem = "";
            
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.Schemas.Add("urn:iso:std:iso:20022:tech:xsd:pain.008.001.02", xsdReader);
            settings.ValidationType = ValidationType.Schema;
            settings.ValidationEventHandler += new ValidationEventHandler(SettingsValidationEventHandler);

            // Schema checks run only as nodes are read, so the empty loop drains the reader.
            // Malformed XML throws here, and the event is then not raised.
            using (XmlReader reader = XmlReader.Create(XmlPath, settings))
                while (reader.Read());
            RaiseEvent(EventArgs.Empty);
        }

        public void ValidarSEPA_XML(string Xml)
        {
            string SepaXsd = Utils.LoadEmbeddedText("pain.008.001.02.xsd", Encoding.Default);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(SepaXsd);

            XmlReader xsdReader = new XmlNodeReader(xmlDoc);
            Mensagem = "";

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.Schemas.Add("urn:iso:std:iso:20022:tech:xsd:pain.008.001.02", xsdReader);
            settings.ValidationType = ValidationType.Schema;
            settings.ValidationEventHandler += new ValidationEventHandler(SettingsValidationEventHandler);

            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            // Parsing first, with the resolver cleared, makes malformed input throw before
            // validation starts.
            xml.LoadXml(Xml);

            XmlReader reader2 = XmlReader.Create(new System.IO.StringReader(Xml));
            XmlReader reader = XmlReader.Create(reader2, settings);
            while (reader.Read()) ;
            RaiseEvent(EventArgs.Empty);
        }
        
        /// <summary>
        /// Each issue adds two lines, for example "Erro: …" followed by "Linha: 12".
        /// </summary>
        private void SettingsValidationEventHandler(object sender, ValidationEventArgs e)
        {
            if (e.Severity == XmlSeverityType.Warning)
            {
                Mensagem = Mensagem + "Aviso: " + e.Message + "\r\n";
                Mensagem = Mensagem + "Linha: " + e.Exception.LineNumber + "\r\n";
            }
            else if (e.Severity == XmlSeverityType.Error)
            {
                Mensagem = Mensagem + "Erro: " + e.Message + "\r\n";
                Mensagem = Mensagem + "Linha: " + e.Exception.LineNumber + "\r\n";
            }
        }
    }
}
