/*
 * Read contract for DireccionRegional records: a queryable set plus lookup of a single entry by
 * its id.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IDireccionRegionalRepository
    {
        IQueryable<DireccionRegional> DireccionesRegionales { get; }
        DireccionRegional GetDireccionRegionalByID(int direccionRegionalId);
    }
}
