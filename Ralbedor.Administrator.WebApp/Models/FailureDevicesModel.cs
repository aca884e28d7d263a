/*
 * A view model holding lists of stalls, monitors, turnstiles and infomats, plus two flags that
 * control display. The flags are set independently of whether the lists are filled.
 */
using System.Collections.Generic;
using System.Web;
using Ralbedor.Kernel.Admin.Model;

namespace Ralbedor.Administrator.WebApp.Models
{
    public class FailureDevicesModel
    {
        public bool ShowTurnistles { get; set; }

        public bool ShowInfomats { get; set; }

        public List<TicketStall> TicketStalls { get; set; }

        public List<Monitor> Monitors { get; set; }

        public List<Turnstile> Turnstiles { get; set; }

        public List<Infomat> Infomats { get; set; }
    }
}
