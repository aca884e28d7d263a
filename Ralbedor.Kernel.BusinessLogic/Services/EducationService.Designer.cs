#pragma warning disable 1591

namespace Services {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="RemoteServiceSoap", Namespace="http://www.datex-soft.com/")]
    public class EducationService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback RegisterMigrantOperationCompleted;

        /// <remarks/>
        public EducationService() {
            this.Url = "http://education-service.example/tm/RemoteService.html";
        }

        /// <remarks/>
        public event RegisterMigrantCompletedEventHandler RegisterMigrantCompleted;

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.datex-soft.com/RegisterMigrant", RequestNamespace="http://www.datex-soft.com/", ResponseNamespace="http://www.datex-soft.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Result")]
        public Result RegisterMigrant(string ticketId) {
            object[] results = this.Invoke("RegisterMigrant", new object[] {
                        ticketId});
            return ((Result)(results[0]));
        }

        /// <remarks/>
        public System.IAsyncResult BeginRegisterMigrant(string ticketId, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RegisterMigrant", new object[] {
                        ticketId}, callback, asyncState);
        }

        /// <remarks/>
        public Result EndRegisterMigrant(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Result)(results[0]));
        }

        /// <remarks/>
        public void RegisterMigrantAsync(string ticketId) {
            this.RegisterMigrantAsync(ticketId, null);
        }

        /// <remarks/>
        public void RegisterMigrantAsync(string ticketId, object userState) {
            if ((this.RegisterMigrantOperationCompleted == null)) {
                this.RegisterMigrantOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterMigrantOperationCompleted);
            }
            this.InvokeAsync("RegisterMigrant", new object[] {
                        ticketId}, this.RegisterMigrantOperationCompleted, userState);
        }

        private void OnRegisterMigrantOperationCompleted(object arg) {
            if ((this.RegisterMigrantCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RegisterMigrantCompleted(this, new RegisterMigrantCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }

        /// <summary>
        /// Создать реализацию сервиса по параметру в БД
        /// </summary>
        /// <returns></returns>
        public static EducationService Create()
        {
            Trace.TraceInformation("Создание сервиса образования Url={0}", Ralbedor.Kernel.Controller.SettingController.GetStringValueByKey("EducationService_Url"));
            var service = new EducationService();
            service.Url = Ralbedor.Kernel.Controller.SettingController.GetStringValueByKey("EducationService_Url");
            return service;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.datex-soft.com/")]
    public class Result {
        
        private RegistrationInfo registrationInfoField;
        
        private string errorField;
        
        /// <remarks/>
        public RegistrationInfo RegistrationInfo {
            get {
                return this.registrationInfoField;
            }
            set {
                this.registrationInfoField = value;
            }
        }
        
        /// <remarks/>
        public string Error {
            get {
                return this.errorField;
            }
            set {
                this.errorField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.datex-soft.com/")]
    public class RegistrationInfo {
        
        private string classNameField;
        
        private string computerNameField;
        
        /// <remarks/>
        public string ClassName {
            get {
                return this.classNameField;
            }
            set {
                this.classNameField = value;
            }
        }
        
        /// <remarks/>
        public string ComputerName {
            get {
                return this.computerNameField;
            }
            set {
                this.computerNameField = value;
            }
        }
    }
}

#pragma warning restore 1591
