/*
 * Contract for PremioGuia links: listing by award id, lookup by id, and save, with results
 * returned as enumerables rather than queryables.
 */
using System.Collections.Generic;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IPremioGuiaRepository
    {
        IEnumerable<PremioGuia> GetPremioGuiaByPremioId(int premioId);
        PremioGuia GetPremioGuiaById(int premioGuiaId);
        void GuardarPremioGuia(PremioGuia premioGuia);
    }
}
