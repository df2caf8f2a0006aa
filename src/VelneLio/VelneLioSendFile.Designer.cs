using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Services.Description;
using System.Xml;

namespace WeldaZo.VelneLio {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3074")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://transfer.example/webservices/")]
    public class VelneLioCommunicationClientTransferResult {
        private string downloadUrlField;
        private System.DateTime downloadUrlExpirationDateField;
        
        /// <remarks/>
        public string DownloadUrl {
            get {
                return this.downloadUrlField;
            }
            set {
                this.downloadUrlField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime DownloadUrlExpirationDate {
            get {
                return this.downloadUrlExpirationDateField;
            }
            set {
                this.downloadUrlExpirationDateField = value;
            }
        }
    }
}
namespace WeldaZo.VelneLio {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SendFileCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal SendFileCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public VelneLioCommunicationClientTransferResult Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((VelneLioCommunicationClientTransferResult)(this.results[0]));
            }
        }
    }
}
