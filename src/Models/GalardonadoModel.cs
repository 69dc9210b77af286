/*
 * Plain data holder linking to a Premio by PremioID and navigation property, with award texts, a
 * version and two dates.
 */
using System;
using System.Web;
using ProyectoCalidad.Domain.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ProyectoCalidad.WebUI.Models
{
    public class GalardonadoModel
    {
        public int Id { get; set; }

        public int PremioID { get; set; }

        public virtual Premio Premio { get; set; }

        public string Galardon { get; set; }

        public string ReconocimientoInternacional { get; set; }

        /// <summary>
        /// Validation rejects a Version longer than four characters.
        /// </summary>
        [StringLength(4)]
        public string Version { get; set; }


        public DateTime FechaPremiacion { get; set; }

        /// <summary>
        /// Defaults to local time at construction unless set otherwise.
        /// </summary>
        public DateTime Creacion { get; set; } = DateTime.Now;
    }
}
