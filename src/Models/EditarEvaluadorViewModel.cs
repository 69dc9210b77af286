/*
 * Pairs one evaluator being edited with the teams it can be assigned to.
 */
using System.Collections.Generic;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.WebUI.Models
{
    public class EditarEvaluadorViewModel
    {
        public IEnumerable<Equipos> Equipos { get; set; }
        public  EvaluadorPremio EvaluadorPremio { get; set; }
    }
}
