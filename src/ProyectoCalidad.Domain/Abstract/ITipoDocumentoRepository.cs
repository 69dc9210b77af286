/*
 * Contract for TipoDocumento records: query, save, and deactivate by id, with no userId on either
 * write.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface ITipoDocumentoRepository
    {
        IQueryable<TipoDocumento> TipoDocumento { get; }
        void GuardarTipoDocumento(TipoDocumento tipoDocumento);
        void InactivarTipoDocumento(int tipoDocumentoId);
    }
}
