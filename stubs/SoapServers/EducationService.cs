// Stand-in for the education administration's migrant registration service (ASMX "RemoteService", binding RemoteServiceSoap,
// namespace http://www.datex-soft.com/, operation RegisterMigrant(ticketId) -> Result {RegistrationInfo {ClassName, ComputerName}, Error}).
// It registers each ticket once, in the order the tickets come, seating 20 per class; a ticket id that is not a number is an error.
using System.Collections.Generic;
using System.Xml.Linq;

static class EducationService
{
    static readonly XNamespace Ns = "http://www.datex-soft.com/";
    static readonly Dictionary<long, int> Seats = new Dictionary<long, int>();

    public static XElement Answer(XElement call)
    {
        string ticketId = (string)call.Element(Ns + "ticketId");
        long ticket;
        var result = new XElement(Ns + "Result");
        if (!long.TryParse(ticketId, out ticket) || ticket <= 0)
            result.Add(new XElement(Ns + "Error", "Талон " + ticketId + " не найден"));
        else
        {
            int seat;
            if (!Seats.TryGetValue(ticket, out seat))
                Seats[ticket] = seat = Seats.Count;
            result.Add(new XElement(Ns + "RegistrationInfo", new XElement(Ns + "ClassName", (seat / 20 + 1).ToString()),
                new XElement(Ns + "ComputerName", "PC-" + (seat % 20 + 1).ToString("00"))));
        }
        return new XElement(Ns + "RegisterMigrantResponse", result);
    }
}
