// Stand-in for the DALTELIX registry ("ИС Реестр", JAX-WS QmsWebSupportServiceService, namespace http://daltelix.ru/qms/).
// Operation getClientInfo(id) -> getClientInfoResponse {result {code}, person {id}, event* {code, params}, errorMessage}.
// A subject id that is a number is found (code OK) and has a patent document event: handled when the id is even, in work when odd;
// any other id is not found (code NOT_FOUND, errorMessage).
using System.Xml.Linq;

static class DaltelixRegistry
{
    static readonly XNamespace Ns = "http://daltelix.ru/qms/";

    public static XElement Answer(XElement call)
    {
        string id = (string)call.Element(Ns + "id");
        long subject;
        bool found = long.TryParse(id, out subject);
        return new XElement(Ns + "getClientInfoResponse",
            new XElement(Ns + "result", new XElement(Ns + "code", found ? "OK" : "NOT_FOUND")),
            found ? new XElement(Ns + "person", new XElement(Ns + "id", id)) : null,
            found ? new XElement(Ns + "event", new XElement(Ns + "code", "Patent_doc"),
                new XElement(Ns + "params", subject % 2 == 0 ? "status=handled" : "status=in_work")) : null,
            found ? null : new XElement(Ns + "errorMessage", "Субъект " + id + " не найден"));
    }
}
