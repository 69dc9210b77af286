/*
 * Carries one Guia with a premio name string and a sequence of Criterio entities.
 */
using ProyectoCalidad.Domain.Entities;
using System.Collections.Generic;
using System.Web;

namespace ProyectoCalidad.WebUI.Models
{
    public class GuiaPostulanteViewModel
    {
        public Guia Guia { get; set; }
        public string PremioNombre { get; set; }
        public IEnumerable<Criterio> Criterios { get; set; }
    }
}
