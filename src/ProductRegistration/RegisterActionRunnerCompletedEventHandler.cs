namespace ActionRunner.ProductRegistration {


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void RegisterActionRunnerCompletedEventHandler(object sender, RegisterActionRunnerCompletedEventArgs e);
}
