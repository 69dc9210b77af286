/*
 * Flat, award-centred summary of one team for display, with its members as identity users.
 * Miembros is not initialized and stays null until it is assigned.
 */
using System.Collections.Generic;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.WebUI.Models
{    
    public class EquipoInfoViewModel
    {
        //esta clase será de tipo vista
        //Centrado a premios        

        public int PremioID { get; set; }
        public string TipoPremio { get; set; }
        public string EquipoNombre { get; set; }
        public string EquipoDescripcion { get; set; }
        public string InstitucionNombre { get; set; }
        public bool EquipoEstado { get; set; }

        public List<ApplicationUser> Miembros { get; set; }



    }
}
