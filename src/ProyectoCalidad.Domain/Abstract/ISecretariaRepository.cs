/*
 * Contract for Secretaria records: a queryable set and lookup by Identity user id string.
 */
using System.Linq;
using ProyectoCalidad.Domain.Entities;

namespace ProyectoCalidad.Domain.Abstract
{
    public interface ISecretariaRepository
    {
        IQueryable<Secretaria> Secretarias { get; }
        Secretaria GetSecretariaByUsuarioId(string usuarioId);
    }
}
