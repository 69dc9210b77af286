/*
 * Contract whose Instituciones are Organismo records: query, lookup by id, and a save named for
 * public institutions.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IInstitucionPublicaRepository
    {
        IQueryable<Organismo> Instituciones { get; }
        Organismo GetInstitucionById(int id);
        void GuardarInstitucionPublica(Organismo organismo);
    }
}
