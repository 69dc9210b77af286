/*
 * Holds view data for a calendar: one event per agenda, tied to a PremioID, with start and end
 * both as DateTime values and as separate text times. It also carries a category paired with a
 * colour.
 */
using System;

namespace ProyectoCalidad.WebUI.Models
{
    public class CalendarViewModel
    {
        public int AgendaId { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public string className { get; set; }
        public DateTime start { get; set; }
        public DateTime end { get; set; }
        public string timeStart { get; set; }
        public string timeEnd { get; set; }
        public long dateUnix { get; set; }
        public int PremioID { get; set; }
    }

    public class CategoriaViewModel
    {
        public string Categoria { get; set; }
        public string Color { get; set; }
    }
}
