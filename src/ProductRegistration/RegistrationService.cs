namespace ActionRunner.ProductRegistration {


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="RegistrationServiceSoap", Namespace="http://tempuri.org/")]
    public partial class RegistrationService : System.Web.Services.Protocols.SoapHttpClientProtocol {

        private System.Threading.SendOrPostCallback RegisterActionRunnerOperationCompleted;

        /// <remarks/>
        public RegistrationService() {
            this.Url = global::ActionRunner.Properties.Settings.Default.ActionRunner_ProductRegistration_RegistrationService;
        }

        /// <remarks/>
        public event RegisterActionRunnerCompletedEventHandler RegisterActionRunnerCompleted;

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/RegisterActionRunner", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool RegisterActionRunner(string serialNumber) {
            object[] results = this.Invoke("RegisterActionRunner", new object[] {
                        serialNumber});
            return ((bool)(results[0]));
        }

        /// <remarks/>
        public void RegisterActionRunnerAsync(string serialNumber) {
            this.RegisterActionRunnerAsync(serialNumber, null);
        }

        /// <remarks/>
        public void RegisterActionRunnerAsync(string serialNumber, object userState) {
            if ((this.RegisterActionRunnerOperationCompleted == null)) {
                this.RegisterActionRunnerOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegisterActionRunnerOperationCompleted);
            }
            this.InvokeAsync("RegisterActionRunner", new object[] {
                        serialNumber}, this.RegisterActionRunnerOperationCompleted, userState);
        }

        private void OnRegisterActionRunnerOperationCompleted(object arg) {
            if ((this.RegisterActionRunnerCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RegisterActionRunnerCompleted(this, new RegisterActionRunnerCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
