/*
 * Bundles data for a Guia listing: a paged list from the project's Paging namespace alongside
 * plain sequences of guides, criteria, subcriteria and examples.
 */
using ProyectoCalidad.Domain.Entities;
using ProyectoCalidad.Models.Paging;
using System.Collections.Generic;
using System.Web;

namespace ProyectoCalidad.WebUI.Models
{
    public class GuiaIndexData
    {
        public IPagedList<Guia> Guia { get; set; }
        public IEnumerable<Guia> Guias { get; set; }
        public IEnumerable<Criterio> Criterios { get; set; }
        public IEnumerable<SubCriterio> SubCriterios { get; set; }
        public IEnumerable<Ejemplo> Ejemplos { get; set; }
    }
}
