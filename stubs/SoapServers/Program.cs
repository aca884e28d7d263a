// Host of the stand-ins for outside SOAP servers that cannot be had here (education registration, DALTELIX registry).
// Listens on the prefix given as the first argument (default http://127.0.0.1:8091/) and answers each SOAP 1.1 call
// by the path it is posted to; every answer is worked out from the request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

static class Program
{
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

    static readonly Dictionary<string, Func<XElement, XElement>> Services = new Dictionary<string, Func<XElement, XElement>>(StringComparer.OrdinalIgnoreCase)
    {
        { "/education/RemoteService.asmx", EducationService.Answer },
        { "/daltelix/QmsWebSupportService", DaltelixRegistry.Answer }
    };

    static void Main(string[] args)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:8091/");
        listener.Start();
        Console.WriteLine("listening on " + string.Join(", ", listener.Prefixes));
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            try
            {
                Func<XElement, XElement> service;
                // An unknown path gets a SOAP fault with status 500 here, where a real web server
                // answers 404.
                if (!Services.TryGetValue(context.Request.Url.AbsolutePath, out service))
                    throw new FileNotFoundException(context.Request.Url.AbsolutePath);
                XElement call = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
                Reply(context, 200, service(call));
            }
            catch (Exception ex)
            {
                Reply(context, 500, new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.Message)));
            }
        }
    }

    static void Reply(HttpListenerContext context, int status, XElement body)
    {
        byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + new XElement(Soap + "Envelope",
            new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", body)).ToString(SaveOptions.DisableFormatting));
        context.Response.StatusCode = status;
        context.Response.ContentType = "text/xml; charset=utf-8";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }
}
