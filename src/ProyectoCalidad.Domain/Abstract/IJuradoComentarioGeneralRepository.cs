/*
 * Contract for JuradoComentarioGeneral records: a queryable set, lookup by a nullable id, and a
 * save call without a userId.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface IJuradoComentarioGeneralRepository
    {
        IQueryable<JuradoComentarioGeneral> Juradocomentarios { get; }
        JuradoComentarioGeneral GetJuradoComentarioGeneral(int? id);
        void GuardarJuradoComentarioGeneral(JuradoComentarioGeneral comentario);
    }
}
