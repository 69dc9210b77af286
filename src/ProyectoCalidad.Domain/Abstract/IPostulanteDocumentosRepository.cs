/*
 * Contract for applicant documents that also exposes document types, applicant institutions and
 * awards as queryables. Its save and deactivate calls take no userId.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IPostulanteDocumentosRepository
    {
        IQueryable<PostulanteDocumentos> PostulanteDocumentos { get; }
        IQueryable<TipoDocumento> TipoDocumento { get; }
        IQueryable<InstitucionPostulante> Postulantes { get; }
        IQueryable<Premio> Premio { get; }
        void GuardarPostulanteDocumento(PostulanteDocumentos documento);
        void InactivarPostulanteDocumento(int postulanteDocumentoId);
    }
}
