/*
 * Same shape as the jury version: selected institution ids, the award, its teams, and the
 * MultiSelectList that renders the choices.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.WebUI.Models
{
    public class EquipoPostulantesModelView
    {
        public int[] InstitucionPostulanteID { get; set; }
        public Premio Premio { get; set; }
        public List<Equipos> Equipos { get; set; }

        public MultiSelectList Postulantes { get; set; }
       

    }
}
