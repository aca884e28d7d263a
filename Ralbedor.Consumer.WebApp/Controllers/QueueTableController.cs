/*
 * Serves the queue display boards, returning a page and then JSON for it to fetch. Index loads the
 * monitor settings for a device id, fills ViewBag, builds the style script through ApplyStyle and
 * renders the view named by the monitor's Code. The page's QueryUrl posts the same device id and
 * code back to QueueDisplayInfo, which reshapes the device's ticket list into the JSON layout that
 * board type expects. clock returns the clock SVG with a requested fill colour. Both Index and
 * QueueDisplayInfo set the thread culture to ru-RU first, so the numbers, times and dates they
 * format follow that culture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Ralbedor.Consumer.WebApp.Models;
using Ralbedor.Kernel.BusinessLogic;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Model;
using Ralbedor.Kernel.Common.Trace;

namespace Ralbedor.Consumer.WebApp.Controllers
{
    /// <summary>
    /// Each action can throw on bad input or unknown board codes, and the filter on the class is
    /// left to handle those exceptions.
    /// </summary>
    [ErrorHandling]
    public class QueueTableController : Controller
    {
        /// <summary>
        /// The queue manager is supplied from outside and is the only source of monitor settings
        /// and ticket lists.
        /// </summary>
        public QueueTableController(QueueManager queueManager)
        {
            _queueManager = queueManager;
        }

        /// <summary>
        /// Name of the monitor attribute whose value holds the sector colour.
        /// </summary>
        private const string ATTRIBUTE_SectorColor = "SectorColor";
        private const string DEFAULT_SectorColor = "#000000";
        private const string CULTURE_Russian = "ru-RU";
        private const string VIEW_ErrorView = "Error";
        /// <summary>
        /// The style template contains these marker texts, and ApplyStyle swaps them for the sector
        /// colour, the content folder URL and the clock action URL.
        /// </summary>
        private const string REPLACE_MARK_SectorColor = "0491ad";
        private const string REPLACE_MARK_ContentPath = "contentpath";
        private const string REPLACE_MARK_ClockImagePath = "clockpath";
        private const string MIME_SVG = "image/svg+xml";
        /// <summary>
        /// The clock SVG tags its fillable element with this class attribute, and clock replaces
        /// the whole attribute with an inline fill style.
        /// </summary>
        private const string REPLACE_MARK_ClockFillColor = "class=\"svgClockImage\"";
        // новые табло
        private const string VIEW_IndexNew = "IndexNew";
        private const string VIEW_DoctorIndexNew = "DoctorIndexNew";
        private const string VIEW_ClassIndexNew = "ClassIndexNew";
        private const string VIEW_DoctorNew = "DoctorNew";
        private const string VIEW_ClassNew = "ClassNew";
        // старые табло
        private const string VIEW_OldDoctorIndex = "DoctorIndex";
        private const string VIEW_OldClass = "Class";
        private const string VIEW_OldDoctor = "Doctor";
        private const string VIEW_Index = "Index";
        private const string VIEW_OldClassIndex = "ClassIndex";

        private const string VIEW_Advert = "Advertising";
        private const string ATTRIBUTE_MaxZoneTime = "MaxZoneTime";

        /// <summary>
        /// Set once in the constructor and shared by Index and QueueDisplayInfo.
        /// </summary>
        private QueueManager _queueManager;

        protected void ApplyStyle(List<QueueAttribute> Attributes)
        {
            // SingleOrDefault throws if a monitor has more than one SectorColor attribute. With
            // none, the default "#000000" is used.
            var color = Attributes.Where(vx => vx.Name == ATTRIBUTE_SectorColor).Select(vx => vx.Value).SingleOrDefault() ?? DEFAULT_SectorColor;

            // The leading '#' is stripped because the template markers and the clock URL take bare
            // hex digits. For example, "#1a2b3c" becomes "1a2b3c".
            color = color.TrimStart(new char[] { '#' });

            // Only the 3- or 6-character hex forms pass this check. "#12345" trims to 5 characters
            // and is rejected, but the digits themselves are not checked.
            if (color.Length != 3 && color.Length != 6)
            {
                throw new ArgumentException("Цвет неправильный, должен быть цвет", "Attributes");
            }
            ViewBag.StyleScript = RS.queuetablestyles.Replace(REPLACE_MARK_SectorColor, color).Replace(REPLACE_MARK_ContentPath, Url.Content("~/Content")).Replace(REPLACE_MARK_ClockImagePath, Url.Action("clock", "QueueTable"));
        }

        public ActionResult Index(string id)
        {
            // Setting the culture here fixes the format of the window number below for this
            // request.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(CULTURE_Russian);

            // The device id also picks the monitor's board type through monitor.Code.
            var monitor = _queueManager.GetMonitorSettings(id);

            ViewBag.DeviceId = id;
            ViewBag.Title = monitor.SectorFullName;
            ViewBag.Zone = monitor.PlaceName;
            // A missing window number shows as "00", and window 7 shows as "07".
            ViewBag.Window = (monitor.WindowNumber ?? 0).ToString("00");
            var maxZoneTime = monitor.Attributes.Find(item => item.Name == ATTRIBUTE_MaxZoneTime);
            int maxZoneTimeValue;
            // -1 marks an absent, empty or non-numeric MaxZoneTime for the view. For example, "15"
            // gives 15 and "abc" gives -1.
            if (maxZoneTime == null || string.IsNullOrEmpty(maxZoneTime.Value) || !int.TryParse(maxZoneTime.Value, out maxZoneTimeValue))
            {
                maxZoneTimeValue = -1;
            }
            ViewBag.MaxZoneTime = maxZoneTimeValue;
            // First() throws on an empty SectorFullName. Otherwise only the first letter is
            // upper-cased, so "abc" becomes "Abc".
            var firstLetter = monitor.SectorFullName.First();
            string sectorName = firstLetter.ToString().ToUpper() + String.Join("", monitor.SectorFullName.Skip(1));
            // The new board types, plus the advertising board, show the sector's last name in full
            // upper case instead of the capitalised full name.
            switch (monitor.Code)
            {
                case VIEW_IndexNew:
                case VIEW_DoctorIndexNew:
                case VIEW_ClassIndexNew:
                case VIEW_DoctorNew:
                case VIEW_Advert:
                case VIEW_ClassNew:
                    sectorName = monitor.SectorLastName.ToUpper();
                    break;
                default:
                    break;
            }

            ViewBag.Sector = sectorName;
            // The page polls this URL, and QueueDisplayInfo chooses its JSON shape from the same
            // code, so the view and the data stay paired.
            ViewBag.QueryUrl = Url.Action("QueueDisplayInfo", new { deviceId = ViewBag.DeviceId, code = monitor.Code });
            ViewBag.Attributes = monitor.Attributes;

            // This must run after the attributes are loaded and before the view renders, because
            // the view reads ViewBag.StyleScript.
            ApplyStyle(monitor.Attributes);

            // The board code is used directly as the view name.
            return View(monitor.Code);
        }

        public FileResult clock(string Color)
        {
            // A null Color fails here before the length check. Only 3 or 6 characters are
            // accepted, with no '#', matching what ApplyStyle produces.
            if (Color.Length != 6 && Color.Length != 3)
            {
                throw new ArgumentOutOfRangeException("Color");
            }

            // здесь будем менять цвет также и по параметру
            var svg = System.IO.File.ReadAllText(Server.MapPath("~/Content/clock.svg")).Replace(REPLACE_MARK_ClockFillColor, "style=\"fill:#"+Color+";\"");
            // The SVG file is read from disk on every call and returned as UTF-8 bytes.
            return File(Encoding.UTF8.GetBytes(svg), MIME_SVG);
        }

        /// <summary>
        /// Restricted to POST, so the page must post to QueryUrl. A GET request does not reach this
        /// action.
        /// </summary>
        [HttpPost]
        public JsonResult QueueDisplayInfo(string deviceId, string code)
        {
            // The culture is set again because this is a separate request. column1 and column2 are
            // formatted with it as the short time and date.
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(CULTURE_Russian);

            // Every board type except the advertising one uses this list, but the list is fetched
            // for all codes.
            var tickets = _queueManager.GetList(deviceId);

            switch (code)
            {
                // The advertising board only needs the clock and date.
                case VIEW_Advert:
                    return Json(new
                    {
                        column1 = DateTime.Now.ToShortTimeString(),
                        column2 = DateTime.Now.ToShortDateString()
                    });
                // Tickets in WindowProcessing are left out. inProcess is true only for
                // WindowWaiting tickets.
                case VIEW_DoctorIndexNew:
                    return Json(new
                    {
                        data = tickets.Where(v => v.Status != TicketStatus.WindowProcessing).Select(v => new { number = v.Number, windowNumber = v.WindowNumber, inProcess = v.Status == TicketStatus.WindowWaiting }).ToArray(),
                        column1 = DateTime.Now.ToShortTimeString(),
                        column2 = DateTime.Now.ToShortDateString()
                    });
                // Every ticket is sent, and a null window number becomes an empty string.
                case VIEW_ClassIndexNew:
                case VIEW_OldDoctorIndex:
                    return Json(new
                    {
                        data = tickets.Select(v => new { number = v.Number, windowNumber = v.WindowNumber ?? "", elapsedTime = v.ElapsedTime }).ToArray(),
                        column1 = DateTime.Now.ToShortTimeString(),
                        column2 = DateTime.Now.ToShortDateString()
                    });
                case VIEW_ClassNew:
                    return Json(new
                    {
                        data = tickets.Select(v => new { number = v.Number, ws = v.ExtNumber ?? "" }).ToArray(),
                        column1 = DateTime.Now.ToShortTimeString(),
                        column2 = DateTime.Now.ToShortDateString()
                    });
                // Each row's shape depends on the window. Tickets with a window number get a
                // nested inProcess object holding the window and ExtNumber, and the rest carry
                // only the number.
                case VIEW_OldClassIndex:
                    var rows = new List<object>();
                    foreach (var item in tickets)
                    {
                        if (!string.IsNullOrEmpty(item.WindowNumber))
                        {
                            rows.Add(new
                            {
                                number = item.Number,
                                inProcess = new
                                {
                                    window = item.WindowNumber,
                                    text = item.ExtNumber
                                }
                            });
                        } else {
                            rows.Add(new { number = item.Number });
                        }
                    }
                    return Json(new
                    {
                        data = rows.ToArray(),
                        column1 = DateTime.Now.ToShortTimeString(),
                        column2 = DateTime.Now.ToShortDateString()
                    });
                // numbers holds tickets at a window, with inProcess true for WindowWaiting and
                // false for WindowProcessing. others holds Walking and NotSet tickets.
                case VIEW_Index:
                    return Json(new
                    {
                        numbers = tickets.Where(vx => vx.Status == TicketStatus.WindowWaiting || vx.Status == TicketStatus.WindowProcessing)
                            .Select(v => new { number = v.Number, windowNumber = v.WindowNumber ?? "", inProcess = v.Status == TicketStatus.WindowWaiting }).ToArray(),
                        others = tickets.Where(vx => vx.Status == TicketStatus.Walking || vx.Status == TicketStatus.NotSet).Select(v => new { number = v.Number }).ToArray(),
                        column1 = DateTime.Now.ToShortTimeString(),
                        column2 = DateTime.Now.ToShortDateString()
                    });
                // Unlike Index, only WindowWaiting tickets go into numbers, so inProcess is always
                // true.
                case VIEW_IndexNew:
                    return Json(new
                    {
                        numbers = tickets.Where(vx => vx.Status == TicketStatus.WindowWaiting).Select(v => new { number = v.Number, windowNumber = v.WindowNumber ?? "", inProcess = true }).ToArray(),
                        others = tickets.Where(vx => vx.Status == TicketStatus.Walking || vx.Status == TicketStatus.NotSet).Select(v => new { number = v.Number }).ToArray(),
                        column1 = DateTime.Now.ToShortTimeString(),
                        column2 = DateTime.Now.ToShortDateString()

                    });
                // SingleOrDefault throws if more than one ticket is WindowWaiting or
                // WindowProcessing. With none, a placeholder with an empty ticket is used, and
                // blankTicket then becomes true.
                case VIEW_DoctorNew:
                    var current = tickets.Where(xx => xx.Status == TicketStatus.WindowWaiting || xx.Status == TicketStatus.WindowProcessing)
                            .Select(v => new { ticket = v.Number, blink = v.Status == TicketStatus.WindowWaiting, inProcess = v.Status == TicketStatus.WindowWaiting || v.Status == TicketStatus.WindowProcessing }).SingleOrDefault()
                            ?? new { ticket = "", blink = false, inProcess = true };
                    // others joins at most the first five waiting numbers into one string, such as
                    // "A1, A2, A3".
                    return Json(new
                    {
                        others = String.Join(", ", tickets.Where(xx => xx.Status == TicketStatus.Walking || xx.Status == TicketStatus.NotSet).Select(v => v.Number).Take(5)),
                        ticket = current.ticket,
                        blink = current.blink,
                        blankTicket = String.IsNullOrWhiteSpace(current.ticket),
                        column1 = DateTime.Now.ToShortTimeString(),
                        column2 = DateTime.Now.ToShortDateString()
                    });
                // Same current-ticket rule as DoctorNew, but others is an array of up to twenty
                // numbers, and there is no blankTicket.
                case VIEW_OldDoctor:
                    var currentOld = tickets.Where(xx => xx.Status == TicketStatus.WindowWaiting || xx.Status == TicketStatus.WindowProcessing)
                            .Select(v => new { ticket = v.Number, blink = v.Status == TicketStatus.WindowWaiting, inProcess = v.Status == TicketStatus.WindowWaiting || v.Status == TicketStatus.WindowProcessing }).SingleOrDefault()
                            ?? new { ticket = "", blink = false, inProcess = true };
                    return Json(new
                    {
                        others = tickets.Where(xx => xx.Status == TicketStatus.Walking || xx.Status == TicketStatus.NotSet).Select(v => v.Number).Take(20).ToArray(),
                        ticket = currentOld.ticket,
                        blink = currentOld.blink,
                        column1 = DateTime.Now.ToShortTimeString(),
                        column2 = DateTime.Now.ToShortDateString()
                    });
                // Every ticket is listed, with inProcess true only for Walking tickets. ExtNumber
                // is passed through even when null.
                case VIEW_OldClass:
                    return Json(new
                    {
                        data = tickets.Select(v => (object)new { number = v.Number, ws = v.ExtNumber, inProcess = (v.Status == TicketStatus.Walking) }).ToArray(),
                        column1 = DateTime.Now.ToShortTimeString(),
                        column2 = DateTime.Now.ToShortDateString()
                    });

                // Any code not listed above ends the request with an exception naming the code.
                default:
                    throw new NotImplementedException(String.Format("Нет данных для табло типа: {0}", code));
            }
        }

    }
}
