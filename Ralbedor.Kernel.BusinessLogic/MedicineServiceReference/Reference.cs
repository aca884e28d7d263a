namespace Services {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="EmiasServiceBinding", Namespace="EMIASService")]
    public class EmiasServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback setVisitInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback update_patient_by_ticketOperationCompleted;
        
        /// <remarks/>
        public EmiasServiceService() {
            this.Url = "http://203.0.113.12/soap/server/EmiasService";
        }
        
        /// <remarks/>
        public event setVisitInfoCompletedEventHandler setVisitInfoCompleted;
        
        /// <remarks/>
        public event update_patient_by_ticketCompletedEventHandler update_patient_by_ticketCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("EMIASService#setVisitInfo", RequestNamespace="EMIASService", ResponseNamespace="EMIASService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public SendVisitInfoResponseType setVisitInfo(SendVisitInfoRequestType parameters) {
            object[] results = this.Invoke("setVisitInfo", new object[] {
                        parameters});
            return ((SendVisitInfoResponseType)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsetVisitInfo(SendVisitInfoRequestType parameters, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setVisitInfo", new object[] {
                        parameters}, callback, asyncState);
        }
        
        /// <remarks/>
        public SendVisitInfoResponseType EndsetVisitInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SendVisitInfoResponseType)(results[0]));
        }
        
        /// <remarks/>
        public void setVisitInfoAsync(SendVisitInfoRequestType parameters) {
            this.setVisitInfoAsync(parameters, null);
        }
        
        /// <remarks/>
        public void setVisitInfoAsync(SendVisitInfoRequestType parameters, object userState) {
            if ((this.setVisitInfoOperationCompleted == null)) {
                this.setVisitInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetVisitInfoOperationCompleted);
            }
            this.InvokeAsync("setVisitInfo", new object[] {
                        parameters}, this.setVisitInfoOperationCompleted, userState);
        }
        
        private void OnsetVisitInfoOperationCompleted(object arg) {
            if ((this.setVisitInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.setVisitInfoCompleted(this, new setVisitInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("EMIASService#update_patient_by_ticket", RequestNamespace="EMIASService", ResponseNamespace="EMIASService")]
        [return: System.Xml.Serialization.SoapElementAttribute("return")]
        public object update_patient_by_ticket(string ticket) {
            object[] results = this.Invoke("update_patient_by_ticket", new object[] {
                        ticket});
            return ((object)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult Beginupdate_patient_by_ticket(string ticket, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("update_patient_by_ticket", new object[] {
                        ticket}, callback, asyncState);
        }
        
        /// <remarks/>
        public object Endupdate_patient_by_ticket(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((object)(results[0]));
        }
        
        /// <remarks/>
        public void update_patient_by_ticketAsync(string ticket) {
            this.update_patient_by_ticketAsync(ticket, null);
        }
        
        /// <remarks/>
        public void update_patient_by_ticketAsync(string ticket, object userState) {
            if ((this.update_patient_by_ticketOperationCompleted == null)) {
                this.update_patient_by_ticketOperationCompleted = new System.Threading.SendOrPostCallback(this.Onupdate_patient_by_ticketOperationCompleted);
            }
            this.InvokeAsync("update_patient_by_ticket", new object[] {
                        ticket}, this.update_patient_by_ticketOperationCompleted, userState);
        }
        
        private void Onupdate_patient_by_ticketOperationCompleted(object arg) {
            if ((this.update_patient_by_ticketCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.update_patient_by_ticketCompleted(this, new update_patient_by_ticketCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }

        public static EmiasServiceService Create()
        {
            Trace.TraceInformation("Создание сервиса медицины Url={0}", Ralbedor.Kernel.Controller.SettingController.GetStringValueByKey("EmiasServiceService_Url"));
            return new EmiasServiceService
            {
                Url = Ralbedor.Kernel.Controller.SettingController.GetStringValueByKey("EmiasServiceService_Url")
            };
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="EMIASService")]
    public class SendVisitInfoRequestType {
        
        private string ticketIdField;
        
        /// <remarks/>
        public string ticketId {
            get {
                return this.ticketIdField;
            }
            set {
                this.ticketIdField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="EMIASService")]
    public class ResponseType {
        
        private string codeField;
        
        private string errorIdField;
        
        private string errorDescrField;
        
        /// <remarks/>
        public string code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
        
        /// <remarks/>
        public string errorId {
            get {
                return this.errorIdField;
            }
            set {
                this.errorIdField = value;
            }
        }
        
        /// <remarks/>
        public string errorDescr {
            get {
                return this.errorDescrField;
            }
            set {
                this.errorDescrField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="EMIASService")]
    public class SendVisitInfoResponseType {
        
        private ResponseType resultField;
        
        /// <remarks/>
        public ResponseType result {
            get {
                return this.resultField;
            }
            set {
                this.resultField = value;
            }
        }
    }
}
