/*
 * Declares agenda entities and related lookups: premio activities with start and end times, links
 * between agendas and applicants, people with a role ID, activity states and committee positions.
 * Several start with Estado set to true, so new rows are active unless set otherwise.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ProyectoCalidad.Domain.Entities
{
    public class Agendas
    {
        /// <summary>
        /// The key attribute is needed because EF's convention looks for Id or AgendasID, and
        /// neither exists.
        /// </summary>
        [Key]
        public int AgendaID { get; set; }
        public string Actividad { get; set; }
        public string Descripcion { get; set; }
        public string ClassName { get; set; }
        public DateTime FechaHoraInicio { get; set; }
        public DateTime FechaHoraFinal { get; set; }
        public int PremioID { get; set; }
        public bool Estado { get; set; } = true;
        public bool IsActive { get; set; }
    }

    public class EventoCategoria
    {
        public int EventoCategoriaID { get; set; }
        public string Categoria { get; set; }
        public string Color { get; set; }
    }

    public class PostulantesAgenda
    {
        /// <summary>
        /// As with Agendas, the key's name differs from the convention name PostulantesAgendaID, so
        /// the key attribute marks it.
        /// </summary>
        [Key]
        public int PostulanteAgendaID { get; set; }
        public int AgendaID { get; set; }
        public int PostulanteID { get; set; }
        public bool Estado { get; set; } = true;
    }

    public class Personas
    {
        /// <summary>
        /// The convention would look for PersonasID, so the key attribute is required here too.
        /// </summary>
        [Key]
        public int PersonaID { get; set; }
        public string Nombre { get; set; }
        public string RoleID { get; set; }
        public bool Estado { get; set; } = true;
    }

    public class EstadoActividad
    {
        public int EstadoActividadID { get; set; }
        public string Descripcion { get; set; }
        public bool Estado { get; set; } = true;
    }

    public class CargoComite
    {
        public int CargoComiteID { get; set; }
        public string Descripcion { get; set; }
        public DateTime UltimaActualizacion { get; set; }
    }
}
