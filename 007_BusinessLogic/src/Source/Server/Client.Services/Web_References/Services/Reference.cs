namespace Services
{
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.CodeDom.Compiler;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void update_patient_by_ticketCompletedEventHandler(object sender, update_patient_by_ticketCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void RegisterMigrantCompletedEventHandler(object sender, RegisterMigrantCompletedEventArgs e);

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public delegate void setVisitInfoCompletedEventHandler(object sender, setVisitInfoCompletedEventArgs e);
}
